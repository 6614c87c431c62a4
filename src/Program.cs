/*
 * Starts the Windows Forms app after claiming one of five numbered named-mutex slots, each slot
 * being a separate profile. The slot number picks the profile directory, and slot 1 also copies
 * legacy settings files into it. The claimed mutex is held until the main form closes.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.IO;

namespace ZalsaDex
{
    static class Program
    {
        /// <summary>
        /// Kept static so Main can release the claimed slot after Application.Run returns.
        /// </summary>
        private static Mutex _profileMutex = null;
        private const int MAX_INSTANCES = 5;

        /// <summary>
        /// Windows Forms needs the main thread in a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // 프로필 슬롯 탐색: 사용 가능한 첫 번째 슬롯 찾기
            int targetSlot = -1;
            bool anyRunning = false;

            // Example: if slots 1 and 2 are held by other processes, both handles are disposed,
            // slot 3 is claimed and anyRunning becomes true.
            for (int i = 1; i <= MAX_INSTANCES; i++)
            {
                Mutex slotMutex;
                bool createdNew;
                // With initiallyOwned true, this thread owns the mutex only when createdNew is
                // true. The Global\ prefix makes instances in other sessions count too.
                slotMutex = new Mutex(true, $"Global\\ValraNex_OKX_{i}", out createdNew);

                if (createdNew)
                {
                    // 빈 슬롯 발견 — Mutex를 유지하여 이 슬롯을 잡아둠
                    targetSlot = i;
                    _profileMutex = slotMutex;
                    break;
                }
                else
                {
                    anyRunning = true;
                    // Closing this handle does not affect the process that holds the slot.
                    slotMutex.Dispose();
                }
            }

            // All five slots are held, so the app exits without owning a mutex.
            if (targetSlot == -1)
            {
                // 모든 슬롯이 사용 중
                MessageBox.Show("최대 " + MAX_INSTANCES + "개까지 실행 가능합니다.",
                    Constants.PROGRAM_ALIAS, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // 다른 인스턴스가 실행 중이면 확인 메시지
            if (anyRunning)
            {
                var result = MessageBox.Show(
                    "이미 실행 중인 인스턴스가 있습니다.\n계정 " + targetSlot + "번으로 추가 실행하시겠습니까?",
                    Constants.PROGRAM_ALIAS + " 추가 실행", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result == DialogResult.No)
                {
                    // Frees the slot at once; the release must happen on the thread that acquired
                    // it.
                    _profileMutex.ReleaseMutex();
                    _profileMutex.Dispose();
                    return;
                }
            }

            // 확보된 슬롯 번호로 프로필 설정
            Constants.ProfileIndex = targetSlot;
            // Runs after ProfileIndex is set and before MigrateOldConfig, which copies into
            // Constants paths.
            Constants.InitProfileDir();

            // Profile_1이면 기존 파일 마이그레이션
            if (targetSlot == 1)
            {
                MigrateOldConfig();
            }

            // Blocks until the main form closes, then the slot is released on the same thread.
            Application.Run(new MainForm());

            // 종료 시 Mutex 해제
            _profileMutex.ReleaseMutex();
        }

        /// <summary>
        /// MigrateFile never overwrites, so for each destination the first source found wins:
        /// exe-folder .txt, then the AppData Profile_1 .txt, then its .json. Example: if both the
        /// exe-folder configInfo.txt and the AppData configInfo.json exist, only the .txt is
        /// copied.
        /// </summary>
        private static void MigrateOldConfig()
        {
            string oldDir = Application.StartupPath;
            string oldProfileDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ValraNex-OKX", "Profile_1");

            // exe 폴더에 있는 기존 파일들 → Profile_1로 마이그레이션
            MigrateFile(Path.Combine(oldDir, "configInfo.txt"), Constants.CONFIG_FILE_PATH);
            MigrateFile(Path.Combine(oldDir, "autoConfig.txt"), Constants.AUTO_FILE_PATH);
            MigrateFile(Path.Combine(oldDir, "orderList.txt"), Constants.ORDER_FILE_PATH);

            // 이전 SpecialVersion의 AppData 파일 (Profile_1에서 읽기)
            MigrateFile(Path.Combine(oldProfileDir, "configInfo.txt"), Constants.CONFIG_FILE_PATH);
            MigrateFile(Path.Combine(oldProfileDir, "autoConfig.txt"), Constants.AUTO_FILE_PATH);
            MigrateFile(Path.Combine(oldProfileDir, "orderList.txt"), Constants.ORDER_FILE_PATH);

            // JSON 파일도 확인
            MigrateFile(Path.Combine(oldProfileDir, "configInfo.json"), Constants.CONFIG_FILE_PATH);
            MigrateFile(Path.Combine(oldProfileDir, "autoConfig.json"), Constants.AUTO_FILE_PATH);
            MigrateFile(Path.Combine(oldProfileDir, "orderList.json"), Constants.ORDER_FILE_PATH);
        }

        /// <summary>
        /// Reads a Profile_1 folder under the application base directory and copies only the config
        /// and auto files.
        /// </summary>
        private static void CopyFromProfile1()
        {
            // Profile_1(exe 폴더)에서 설정 파일 복사
            string profile1Dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Profile_1");
            CopyFileIfExists(Path.Combine(profile1Dir, "configInfo.txt"), Constants.CONFIG_FILE_PATH);
            CopyFileIfExists(Path.Combine(profile1Dir, "autoConfig.txt"), Constants.AUTO_FILE_PATH);
        }

        /// <summary>
        /// Copies only when the source exists and the destination does not, so existing profile
        /// files are kept and later runs change nothing.
        /// </summary>
        private static void MigrateFile(string oldPath, string newPath)
        {
            if (File.Exists(oldPath) && !File.Exists(newPath))
            {
                File.Copy(oldPath, newPath);
            }
        }

        /// <summary>
        /// Same rule as MigrateFile: the destination is never overwritten.
        /// </summary>
        private static void CopyFileIfExists(string src, string dst)
        {
            if (File.Exists(src) && !File.Exists(dst))
            {
                File.Copy(src, dst);
            }
        }
    }
}
