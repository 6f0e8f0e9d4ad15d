/*
 * Named string constants, each a single character written as a Unicode escape. Being const, their
 * values are compiled into every place that uses them, so changing one needs a rebuild of those
 * callers.
 */
namespace solvavo.Fonts
{
    public static class IconClass
    {
        public const string Lock = "\ue800";
        public const string PlusCircled = "\ue801";
        public const string MinusCircled = "\ue802";
        public const string LockOpen = "\ue803";
        public const string Forward = "\ue804";
        public const string Cog = "\ue805";
        public const string Download = "\ue806";
        public const string Upload = "\ue807";
        public const string Floppy = "\ue808";
        public const string Ok = "\ue809";
        public const string Rss = "\uf09e";
        public const string ResizeFullAlt = "\uf0b2";
        public const string Menu = "\uf0c9";
        public const string Reply = "\uf112";
        public const string DocTextInv = "\uf15c";
        public const string Search1 = "\uf50d";

    }
}
