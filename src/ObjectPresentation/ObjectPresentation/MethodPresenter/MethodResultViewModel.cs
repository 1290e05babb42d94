namespace ObjectPresentation
{
    /// <summary>
    /// External events.
    /// </summary>
    public delegate void MethodInvokeRequestedRoutedEventHandler(object sender, MethodInvokeRequestedRoutedEventArgs e);
    public delegate void MethodInvokedRoutedEventHandler(object sender, MethodInvokedRoutedEventArgs e);
    public delegate void MethodResultShownRoutedEventHandler(object sender, MethodResultShownRoutedEventArgs e);
}
