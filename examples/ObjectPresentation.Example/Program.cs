using System;
using System.Windows;

namespace ObjectPresentation
{
    /// <summary>
    /// Starts the example: a window holding an <see cref="ObjectPresenter"/> over a <see cref="SampleObject"/>.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var window = new Window
            {
                Title = "ObjectPresentation example",
                Width = 640,
                Height = 720,
                Content = new ObjectPresenter { ObjectInstance = new SampleObject() }
            };
            new Application().Run(window);
        }
    }
}
