// Stand-in for cs_net_lib (not served by any registry): there are no translation files here, so a text
// is its own key; the property ids are plain distinct strings.
namespace cs_net_lib
{
    public static class Constants
    {
        public const string Object_Finish = "FINISH";
        public const string Object_Material = "MATERIAL";
        public const string Object_Class = "CLASS";
    }
}

namespace cs_net_lib.Loc
{
    public static class Localization
    {
        public static string GetText(string key) => key;
    }
}
