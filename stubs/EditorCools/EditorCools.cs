// Stand-in for EditorCools (inspector button attribute; the buttons exist only in the editor) (EditorCools can't be had here).
using System;

namespace EditorCools
{
    public partial class ButtonAttribute : Attribute
    {
        public readonly string Name;

        public ButtonAttribute(string name = null)
        {
            Name = name;
        }
    }
}
