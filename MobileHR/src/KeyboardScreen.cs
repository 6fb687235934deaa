/*
 * Screen base adding a Name and an empty, overridable key-up hook.
 */
using MobileHR.Model;

namespace MobileHR
{
    public class KeyboardScreen : BaseScreen
    {
        public string Name { get; set; }

        public virtual void OnKeyUp(string text,string description)
        {
        }
    }
}
