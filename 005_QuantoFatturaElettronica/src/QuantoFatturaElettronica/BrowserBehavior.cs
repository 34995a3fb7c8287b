/*
 * Attached Html property that lets a bound string drive the page shown in a WPF WebBrowser: each
 * change of the value on a browser renders that string as its document.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuantoFatturaElettronica
{
    public class BrowserBehavior
    {
        public static readonly DependencyProperty HtmlProperty = DependencyProperty.RegisterAttached(
            "Html", typeof(string), typeof(BrowserBehavior), new FrameworkPropertyMetadata(OnHtmlChanged));

        [AttachedPropertyBrowsableForType(typeof(WebBrowser))]
        public static string GetHtml(WebBrowser browser)
        {
            return (string)browser.GetValue(HtmlProperty);
        }

        public static void SetHtml(WebBrowser browser, string value)
        {
            browser.SetValue(HtmlProperty, value);
        }

        static void OnHtmlChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            WebBrowser browser = dependencyObject as WebBrowser;

            // Null or empty input still navigates, to a bare "<HEAD/>" document, so the page shown
            // before is cleared instead of staying visible.
            if (e.NewValue == null || e.NewValue.ToString() == "")
            {
                browser.NavigateToString("<HEAD/>");
                return;
            }

            if (browser != null && e.NewValue != null)
                browser.NavigateToString((string)e.NewValue.ToString());
        }
    }
}
