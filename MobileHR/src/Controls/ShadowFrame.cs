/*
 * Sets a Frame's corner radius at construction from the runtime platform.
 */
using Xamarin.Forms;

namespace MobileHR.Controls
{
    public class ShadowFrame: Frame
    {
        public ShadowFrame()
        {
            var platform = Device.RuntimePlatform;

            // Exact, case-sensitive match; every other platform gets radius 4.
            if (platform == "iOS")
            {
                CornerRadius = 10;
            }
            else
            {
                CornerRadius = 4;
            }
            
        }
    }
}
