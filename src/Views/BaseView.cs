/*
 * A Window base whose CloseMe action closes the window unless callers replace it.
 */
using System;
using System.Windows;

namespace RenbeTor.Views
{
    public class BaseView:Window
    {
        public BaseView()
        {
            CloseMe = () => Close();
        }
        public Action CloseMe { get; set; }
    }
}
