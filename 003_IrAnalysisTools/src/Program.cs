/*
 * With a command-line argument, the app starts on AnalysisWindow using that argument as the start
 * file, window type 1, and an optional language from the second argument. Without arguments, it
 * starts on MainWindow.
 */
using System;
using System.Windows;

namespace IrAnalysisTools
{
    class program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                App app = new App();
                app.StartFileName = args[0];
                app.InitializeComponent();
                app.StartupUri = new Uri("pack://application:,,,/Window/AnalysisWindow.xaml", UriKind.Absolute);
                var win = new AnalysisWindow();
                app.WinType = 1;
                app.MainWindow = win;
                // "zh-CN" is kept as given, and any other second argument selects "en-US"; with
                // only one argument, WinLang is left unset.
                if (args.Length > 1)
                {
                    if (args[1] == "zh-CN")
                    {
                        app.WinLang = "zh-CN";
                    }
                    else
                    {
                        app.WinLang = "en-US";
                    }
                }

                app.Run();



            }
            else
            {
                App app = new App();

                app.InitializeComponent();
                app.StartupUri = new Uri("pack://application:,,,/MainWindow.xaml", UriKind.Absolute);
                app.Run();

                

            }
        }
    }
}
