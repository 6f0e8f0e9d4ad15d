// Replacement for Xamarin.KeyboardHelper (not served by NuGet here): the attached properties and
// the effect that the pages' XAML sets. Off Android no platform effect is registered, so the
// routing effect does nothing, as the real one does where it has no platform part.
using Xamarin.Forms;

namespace Xamarin.KeyboardHelper
{
    public static class KeyboardEffect
    {
        public static readonly BindableProperty EnableKeyboardProperty =
            BindableProperty.CreateAttached("EnableKeyboard", typeof(bool), typeof(KeyboardEffect), true);

        public static readonly BindableProperty RequestFocusProperty =
            BindableProperty.CreateAttached("RequestFocus", typeof(bool), typeof(KeyboardEffect), false);

        public static bool GetEnableKeyboard(BindableObject view) => (bool)view.GetValue(EnableKeyboardProperty);
        public static void SetEnableKeyboard(BindableObject view, bool value) => view.SetValue(EnableKeyboardProperty, value);
        public static bool GetRequestFocus(BindableObject view) => (bool)view.GetValue(RequestFocusProperty);
        public static void SetRequestFocus(BindableObject view, bool value) => view.SetValue(RequestFocusProperty, value);
    }

    public class KeyboardEnableEffect : RoutingEffect
    {
        public KeyboardEnableEffect() : base("KeyboardHelper.KeyboardEnableEffect")
        {
        }
    }
}
