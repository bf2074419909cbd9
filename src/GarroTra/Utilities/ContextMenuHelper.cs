/*
 * Writes Explorer context-menu entries that apply to all file types under the current user's
 * Software\Classes\*\shell key. Each AddTo overload first calls Remove with the same name, so an
 * entry is always rebuilt from scratch. The first two overloads build a cascading entry whose
 * MUIVerb gives the label, with child verbs under a nested shell key. The third builds a single
 * verb. Each verb's command key holds the command line Explorer runs.
 */
using Microsoft.Win32;
using System.Collections.Generic;

namespace GarroTra.Utilities
{
    /// <summary>
    /// Name becomes a registry key name, Text the visible label and Icon the icon value. Command is
    /// stored unchanged as the command line, so the caller supplies any quoting and the %1
    /// placeholder.
    /// </summary>
    public class ContextMenuItemInfo
    {
        public string Name { get; set; }

        public string Text { get; set; }

        public string Icon { get; set; }

        public string Command { get; set; }
    }

    public static class ContextMenuHelper
    {
        public static void AddTo(ContextMenuItemInfo topMenu, List<ContextMenuItemInfo> subMenus)
        {
            // When topMenu is null or subMenus fails IsNull, nothing is removed or written.
            if (topMenu == null || subMenus.IsNull())
            {
                return;
            }

            var topMenuName = topMenu.Name;
            var topMenuText = topMenu.Text;

            string subkeyString = @"Software\Classes\*\shell\" + topMenuName;


            // Removing the old tree first keeps child verbs from an earlier call from surviving
            // when the new list differs.
            Remove(topMenuName);

            using (RegistryKey topKey = Registry.CurrentUser.CreateSubKey(subkeyString))
            {
                topKey.SetValue("MUIVerb", topMenuText);

                topKey.SetValue("Position", "Bottom");

                topKey.SetValue("Icon", topMenu.Icon);

                // An empty SubCommands value together with MUIVerb makes Explorer build the
                // submenu from the nested shell key.
                topKey.SetValue("SubCommands", "");

                foreach (var subMenu in subMenus)
                {
                    // CreateSubKey opens the key if it already exists, so reopening shell for each
                    // item adds siblings to it.
                    using (RegistryKey shell = topKey.CreateSubKey("shell"))
                    using (RegistryKey sKey = shell.CreateSubKey(subMenu.Name))
                    {
                        sKey.SetValue("MUIVerb", subMenu.Text);
                        using (RegistryKey command = sKey.CreateSubKey("command"))
                        {
                            command.SetValue("", subMenu.Command);
                        }
                    }
                }
            }
        }

        public static void AddTo(string topMenuName, string topMenuText, string subMenuName, string subMenuText, string exePath)
        {
            string subkeyString = @"Software\Classes\*\shell\" + topMenuName;

            Remove(topMenuName);

            using (RegistryKey topKey = Registry.CurrentUser.CreateSubKey(subkeyString))
            {
                topKey.SetValue("MUIVerb", topMenuText);

                topKey.SetValue("Position", "Bottom");

                // The ",0" suffix selects the first icon resource inside the executable.
                topKey.SetValue("Icon", exePath + ",0");

                topKey.SetValue("SubCommands", "");


                // With an empty subMenuText, only the top entry is written and it has no child
                // verbs.
                if (!string.IsNullOrEmpty(subMenuText))
                {
                    using (RegistryKey shell = topKey.CreateSubKey("shell"))
                    using (RegistryKey subMenuKey = shell.CreateSubKey(subMenuName))
                    {
                        subMenuKey.SetValue("MUIVerb", subMenuText);
                        subMenuKey.SetValue("Icon", exePath + ",0");
                        using (RegistryKey command = subMenuKey.CreateSubKey("command"))
                        {
                            // The program's path and %1 are quoted, so paths with spaces stay
                            // whole.
                            command.SetValue("", "\"" + exePath + "\" \"%1\"");
                        }
                    }
                }
            }

        }

        public static void AddTo(string menuName, string menuText, string exePath)
        {
            Remove(menuName);

            string subkeyString = @"Software\Classes\*\shell\" + menuName;

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(subkeyString))
            {
                // This single-verb entry takes its label from the key's default value rather than
                // from MUIVerb.
                key.SetValue("", menuText);
                key.SetValue("Position", "Bottom");
                key.SetValue("Icon", exePath + ",0");
                key.SetValue("ImpliedSelectionModel", 1);

                using (RegistryKey command = key.CreateSubKey("command"))
                {

                    command.SetValue("", "\"" + exePath + "\" \"%1\"");
                }
            }
        }

        public static void Remove(string menuName)
        {
            string subkeyString = @"Software\Classes\*\shell\" + menuName;
            // Passing false means an absent entry does not throw, which lets every AddTo call
            // Remove before writing.
            Registry.CurrentUser.DeleteSubKeyTree(subkeyString, false);
        }
    }
}
