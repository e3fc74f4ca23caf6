/*
 * Sends exceptions that go unhandled on the UI dispatcher, or anywhere in the app domain, to one
 * routine. That routine appends a timestamped entry with the source label, message and stack trace
 * to an error log, then calls ErrorWriter.Write.
 */
using System;
using System.Windows;

using Scorerol.io.file.common;
using Scorerol.util;
using Scorerol.service.music;
using System.Windows.Controls;
using Scorerol.service.generalStatus;
using System.Windows.Threading;

namespace Scorerol {
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application {
        private void Application_Startup(object sender, StartupEventArgs e) {
            // Handlers are attached only in Startup, so neither one sees exceptions thrown before
            // this event.
            DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) {
            // Marking the dispatcher exception handled keeps the application running. The
            // app-domain event has no such flag, so its handler only logs.
            e.Handled = true;
            ShowMessageExeption(e.Exception, "DispatcherUnhandledException");
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            ShowMessageExeption((Exception)e.ExceptionObject, "UnhandledException");
        }

        private void ShowMessageExeption(Exception e, string message) {
            // メッセージ作成
            string outputMessage = DateTime.Now.ToString() + "\r\n";
            outputMessage += message + "\r\n";
            outputMessage += string.Format("{0}\r\n{1}", e.Message, e.StackTrace);
            outputMessage += "\r\n\r\n";

            // ログ出力
            FileSaver.SaveAppend("\\log\\errorLog.txt", outputMessage);

            ErrorWriter.Write("error");
        }
    }
}
