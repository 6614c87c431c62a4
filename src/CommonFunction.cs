using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace ZalsaDex
{
    /// <summary>
    /// 로그, 파일, 암호화, 마스킹 공통 함수
    /// </summary>
    public static class CommonFunction
    {
        /// <summary>
        /// 로그창에 한 줄 추가 (최신 줄이 보이도록 스크롤)
        /// </summary>
        public static void WriteMessage(RichTextBox textBox, string message)
        {
            if (textBox.InvokeRequired)
            {
                textBox.BeginInvoke(new Action(() => WriteMessage(textBox, message)));
                return;
            }
            textBox.AppendText(message + Environment.NewLine);
            textBox.SelectionStart = textBox.TextLength;
            textBox.ScrollToCaret();
        }

        /// <summary>
        /// 파일 내용 읽기 (파일이 없으면 "")
        /// </summary>
        public static string ReadFile(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : "";
        }

        /// <summary>
        /// 파일 내용 교체
        /// </summary>
        public static void WriteFile(string path, string text)
        {
            File.WriteAllText(path, text, Encoding.UTF8);
        }

        /// <summary>
        /// 현재 사용자 계정으로 암호화 (Base64)
        /// </summary>
        public static string EncryptField(string value)
        {
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(value ?? ""), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// 복호화 (실패하면 null)
        /// </summary>
        public static string DecryptField(string value)
        {
            try
            {
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 앞 showStart자, 뒤 showEnd자만 남기고 마스킹
        /// </summary>
        public static string GetMaskedValue(string value, int showStart, int showEnd)
        {
            if (string.IsNullOrEmpty(value)) return "";
            if (showStart + showEnd >= value.Length) return new string('*', value.Length);
            return value.Substring(0, showStart) + new string('*', value.Length - showStart - showEnd) + value.Substring(value.Length - showEnd);
        }
    }
}
