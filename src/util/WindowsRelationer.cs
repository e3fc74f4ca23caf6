/*
 * Associates the .scrl extension with this executable under HKEY_CLASSES_ROOT. The extension's
 * default value names a file type keyed by the product name, and that type gets a description, an
 * open verb with a menu label, a command line and a DefaultIcon. Each write uses CreateSubKey,
 * which opens a key if it already exists, so repeated calls overwrite the same values.
 */
using Microsoft.Win32;

namespace Scorerol.util
{
    public class WindowsRelationer
    {
        public static void Relation()
        {
            string extension = ".scrl";
            // The path is quoted so a path with spaces stays one argument, and Windows puts the
            // opened file's path in place of %1.
            string openWith = "\"" + System.Windows.Forms.Application.ExecutablePath + "\" %1";
            string executeName = System.Windows.Forms.Application.ProductName;
            string typeName = "Scorerolファイル";
            string command = "open";
            string commandName = "Open(&O)";
            string icon = System.Windows.Forms.Application.ExecutablePath;
            int icoNum = 0;
            //拡張子を関連付ける
            RegistryKey rk = Registry.ClassesRoot.CreateSubKey(extension);
            rk.SetValue("", executeName);
            rk.Close();
            //ファイルタイプで実行アプリケーション名を設定する
            rk = Registry.ClassesRoot.CreateSubKey(executeName);
            rk.SetValue("", typeName);
            rk = rk.CreateSubKey("shell\\" + command);
            rk.SetValue("", commandName);
            rk = rk.CreateSubKey("command");
            //ここがポイントで、ファイルのパスを引数として渡す
            rk.SetValue("", openWith);
            rk.Close();
            //アイコンの設定
            RegistryKey rkico = Registry.ClassesRoot.CreateSubKey(executeName + "\\DefaultIcon");
            // "path,0" selects the first icon resource inside the executable.
            rkico.SetValue("", icon + "," + icoNum.ToString());
            rkico.Close();
        }

    }
}
