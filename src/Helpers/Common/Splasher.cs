using System;
using System.Windows;

namespace RenbeTor.Helpers.Common
{
    /// <summary>
    /// Взаимодействия со Splash
    /// </summary>
    public static class Splasher
    {
        /// <summary>
        /// Holds the one splash window for the whole application. Assigning a new window does not
        /// close the previous one.
        /// </summary>
        private static Window mSplash;

        /// <summary>
        /// Получает или задает вид Splash.
        /// </summary>
        /// <value>
        /// Вид Splash.
        /// </value>
        public static Window Splash
        {
            get { return Splasher.mSplash; }
            set { Splasher.mSplash = value; }
        }


        /// <summary>
        /// Отображает Splash, если есть.
        /// </summary>
        public static void ShowSplash()
        {
            if (Splasher.mSplash != null) Splasher.mSplash.Show();
        }

        /// <summary>
        /// Закрывает Splash, если есть.
        /// </summary>
        public static void CloseSplash()
        {
            // The window is disposed after closing only if its type implements IDisposable. The
            // field keeps the reference after closing.
            if (Splasher.mSplash != null)
            {
                Splasher.mSplash.Close();
                if (Splasher.mSplash is IDisposable) (Splasher.mSplash as IDisposable).Dispose();
            }
        }

    }
}
