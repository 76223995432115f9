/*
 * Reads and writes key values in an .ini file through the kernel32 profile-string functions, with
 * the file path held per instance.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace QUANOVAN.Soldario.Util {
    //Класс для работы с конфигурационными файлами *.ini
    public class IniFile {
        #region WinAPI
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        #endregion

        public IniFile(string pPath) {
            mPath = pPath;
        }

        public void IniWriteValue(string Section, string Key, string Value) {
            // Per the Win32 API, a null Value deletes the key and a null Key deletes the whole
            // section.
            WritePrivateProfileString(Section, Key, Value, mPath);
        }

        public string IniReadValue(string Section, string Key) {
            var value = new StringBuilder(255);
            // A missing key yields an empty string; longer values are cut to 254 characters, since
            // the 255-character buffer includes the terminator.
            GetPrivateProfileString(Section, Key, "", value, 255, mPath);

            return value.ToString();
        }

        #region Поля
        public string mPath; // полный путь к файлу *.ini
        #endregion
    }
}
