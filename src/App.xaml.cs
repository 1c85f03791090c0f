using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using RenbeTor.Helpers;
using GalaSoft.MvvmLight;
using System.Text;
using System.Globalization;
using System.Threading;
using System.Windows.Threading;
using RenbeTor.Helpers.Common;
using RenbeTor.ViewModels;
using RenbeTor.Views;
using System.Diagnostics;
using RenbeTor.Services;

using Telbebex.Framework.Core.Translation;
using System.Resources;
using System.Windows.Media.Animation;

namespace RenbeTor
{
    /// <summary>
    /// Взаимодействие с таймером
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Drives the delayed opening of the main view after the splash.
        /// </summary>
        DispatcherTimer dispatcherTimer = new DispatcherTimer();
        private bool applicationShutDown;

    
        public ResourceManager ApplicationResourceManager { get; set; }
      
     


        /// <summary>
        /// The main view is built three seconds after start, so the splash stays up at least that
        /// long.
        /// </summary>
        void StartMainView()
        {
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 3);
            dispatcherTimer.Start();
        }
  
        /// <summary>
        /// Отображает главный вид.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // The model is created on every tick. The view is built and shown, and the timer
            // stopped, only while the application is not shutting down.
            MainViewModel model = new MainViewModel();
            if (!applicationShutDown)
            {
                MainView view = new MainView(model);
                view.Show();
                dispatcherTimer.Stop();
            }
        }
        /// <summary>
        /// Called at startup
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            // The Exit handler sets the flag that the timer tick checks, so no main view is built
            // once shutdown has begun.
            Application.Current.Exit += new ExitEventHandler(Current_Exit);
            // Unhandled UI exceptions are logged and marked handled, so the application keeps
            // running instead of closing.
            this.Dispatcher.UnhandledException += OnDispatcherUnhandledException;
            Translator.Current.ProductName = ProductIdentifiers.ProductName;

            // The resource manager must exist before InitializeCultureSettings, which hands it to
            // the translator.
            ApplicationResourceManager = DictionaryFactory.GetResourceManager();
            base.OnStartup(e);

           

           
            //начальные настройки приложения.
            InitializeCultureSettings();
            Process[] processes = null;
            //проверка по имени процесса запущен ли процесс уже.
            //и если процесс запущен более одного раза
            //то закрываем второе приложение
            processes = Process.GetProcessesByName("Telbebex CallMi");
            // The count includes this process, so more than one means another copy is already
            // running.
            if (processes.Length > 1)
            {

                try
                {
                    string message = Translator.GetString("strAppIsStarted");
                    string caption = Translator.GetString("strAttention");
                    // DefaultDesktopOnly lets the box appear even though no window exists yet.
                    MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    Application.Current.Shutdown();
                }
                catch ( System.Collections.Generic.KeyNotFoundException ex )
                {
                    // A missing translation key skips the message; the second copy still shuts down.
                    ErrorLogService.ErrorLog("Culture is not set", ex.StackTrace);
                    Application.Current.Shutdown();
                }
            }
            else
            {
                // Explicit shutdown keeps the application alive when the splash closes before the
                // main window has opened.
                Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                //красивый Splash на старте приложения
                Splasher.Splash = new Views.SplashScreenView();
                Splasher.ShowSplash();
                StartMainView();
            }
        }

        /// <summary>
        /// Handles the Exit event of the Current control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.ExitEventArgs"/> instance containing the event data.</param>
        void Current_Exit(object sender, ExitEventArgs e)
        {
            applicationShutDown = true;
        }

        /// <summary>
        /// Called when application dispatcher is unhandled.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ErrorLogService.ErrorLog("Main event handler", e.Exception.StackTrace);
            e.Handled = true;
        }
        /// <summary>
        /// Инициализируем культуру и тип десятичного разделителя.
        /// </summary>
        void InitializeCultureSettings()
        {
            Settings config = new Settings();
            // Only the language culture name is read. The settings object is dropped right after.
            string CultureSetting = config.Language.Culture;
            config = null;

            //с конфига
            Translator.Current.Culture = CultureInfo.GetCultureInfo(CultureSetting);
            Translator.Current.ProductResourceManager = ApplicationResourceManager;

            //Инициализируем наши разделители как у CultureInfo
            CultureInfo uiCulture = new CultureInfo(CultureSetting);
            //получаем текущий был
            CultureInfo systemCulture = new CultureInfo(CultureInfo.CurrentCulture.Name);
            // The UI culture keeps the chosen language but takes date and time patterns from the
            // system culture. Numbers always use a dot for decimals and a space for grouping, so
            // 1234.5 prints as "1 234.5" with N1.
            uiCulture.NumberFormat.NumberDecimalSeparator = ".";
            uiCulture.NumberFormat.CurrencyDecimalSeparator = ".";
            uiCulture.NumberFormat.NegativeSign = "-";
            uiCulture.NumberFormat.NumberGroupSeparator = " ";
            uiCulture.DateTimeFormat.DateSeparator = systemCulture.DateTimeFormat.DateSeparator;
            uiCulture.DateTimeFormat.ShortDatePattern = systemCulture.DateTimeFormat.ShortDatePattern;
            uiCulture.DateTimeFormat.TimeSeparator = systemCulture.DateTimeFormat.TimeSeparator;
            uiCulture.DateTimeFormat.ShortTimePattern = systemCulture.DateTimeFormat.ShortTimePattern;
            //--------------------------------------------------------------------------
            System.Threading.Thread.CurrentThread.CurrentUICulture = uiCulture;



            //Инициализация информации про кулеьтуру.
            CultureInfo formatCulture = new CultureInfo(CultureSetting);
            // The formatting culture fixes the date pattern to dd.MM.yyyy for both short and long
            // dates, and fixes times to 24-hour HH:mm:ss. System settings are ignored.
            formatCulture.NumberFormat.NumberDecimalSeparator = ".";
            formatCulture.NumberFormat.CurrencyDecimalSeparator = ".";
            formatCulture.NumberFormat.NegativeSign = "-";
            formatCulture.NumberFormat.NumberGroupSeparator = " ";
            formatCulture.DateTimeFormat.DateSeparator = ".";
            formatCulture.DateTimeFormat.ShortDatePattern = "dd.MM.yyyy";
            formatCulture.DateTimeFormat.LongDatePattern = "dd.MM.yyyy";
            formatCulture.DateTimeFormat.TimeSeparator = ":";
            formatCulture.DateTimeFormat.ShortTimePattern = "HH:mm:ss";
            formatCulture.DateTimeFormat.LongTimePattern = "HH:mm:ss";
            //--------------------------------------------------------------------------
            System.Threading.Thread.CurrentThread.CurrentCulture = formatCulture;
        }
    }
}
