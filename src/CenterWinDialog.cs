using System;
using System.Windows.Forms;

namespace ZalsaDex
{
    /// <summary>
    /// using 블록 안에서 열리는 메시지 박스를 소유 폼 가운데에 배치
    /// </summary>
    public class CenterWinDialog : IDisposable
    {
        private readonly Form _owner;

        public CenterWinDialog(Form owner)
        {
            _owner = owner;
            Application.EnterThreadModal += OnEnterThreadModal;
        }

        // 메시지 박스가 뜰 때 활성 폼을 소유 폼 가운데로 이동
        private void OnEnterThreadModal(object sender, EventArgs e)
        {
            _owner.BeginInvoke(new Action(() =>
            {
                Form dialog = Form.ActiveForm;
                if (dialog == null || dialog == _owner) return;
                dialog.StartPosition = FormStartPosition.Manual;
                dialog.Left = _owner.Left + (_owner.Width - dialog.Width) / 2;
                dialog.Top = _owner.Top + (_owner.Height - dialog.Height) / 2;
            }));
        }

        public void Dispose()
        {
            Application.EnterThreadModal -= OnEnterThreadModal;
        }
    }
}
