/*
 * Connects the WPF Help command to compiled help files. The static constructor registers an
 * attached HelpKeyWord property and a class-wide Help command binding on FrameworkElement, so
 * invoking Help on any element runs Executed. Executed looks up a keyword on that element or its
 * visual descendants and passes it to ShowHelp. ShowHelp resolves a localised and an English help
 * file path under the application's root folder and opens the localised one if it exists,
 * otherwise the English one, at the keyword's index entry or at the file's start page.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using System.Globalization;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.Help;

namespace Seldelio.AP.Scope.Plugin
{
    public static class HelpProvider
    {
        static object lockObject;
        static System.Windows.Forms.HelpProvider windowsHelpProvider;

        public static event HelpDelegate HelpEvent;

        public readonly static DependencyProperty HelpKeyWordProperty;

        static HelpProvider()
        {
            lockObject = new object();
            windowsHelpProvider = new System.Windows.Forms.HelpProvider();
            HelpKeyWordProperty = DependencyProperty.RegisterAttached("HelpKeyWord", typeof(string), typeof(HelpProvider));
            CommandBinding helpCB = new CommandBinding(ApplicationCommands.Help, Executed, CanExecute);
            // Registering on FrameworkElement applies the binding to every element type derived
            // from it, and CanExecute always allows the command.
            CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement), helpCB);
        }

        private static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowHelp(HelpProvider.GetHelpKeyWord(sender as FrameworkElement));
        }

        public static void SetHelpKeyWord(DependencyObject obj, string value)
        {
            
            lock (lockObject)
            {
                obj.SetValue(HelpKeyWordProperty, value);
            }
        }

        public static string GetHelpKeyWord(DependencyObject obj)
        {
            return GetHelpKeyWordFromObjectTree(obj);
        }

        /// <summary>
        /// Searches depth first: the element's own keyword wins, then each visual child in order
        /// with its whole subtree, and the first non-empty keyword found is returned; null means
        /// the tree has none.
        /// </summary>
        private static string GetHelpKeyWordFromObjectTree(DependencyObject obj)
        {
            // Setting and reading share lockObject; the recursive calls re-enter the same lock on
            // the same thread, which Monitor allows.
            lock (lockObject)
            {
                string helpKeyWord = (string)obj.GetValue(HelpKeyWordProperty);

                if (string.IsNullOrEmpty(helpKeyWord) == false)
                {
                    return helpKeyWord;
                }

                // check child objects

                int n = VisualTreeHelper.GetChildrenCount(obj);
                for (int i = 0; i < n; i++)
                {
                    helpKeyWord = GetHelpKeyWordFromObjectTree(VisualTreeHelper.GetChild(obj, i) as Visual);

                    if (string.IsNullOrEmpty(helpKeyWord) == false)
                    {
                        return helpKeyWord;
                    }
                }

                return null;

            }
        }

        public static void ShowHelp(string keyword)
        {
            String english = string.Empty;
            String localised = string.Empty;

            //Work out what the help chm location should be from the apps location
            GetHelpFile(out english, out localised);
            ShowHelpFile(english, localised, keyword);
        }

        public static void ShowHelp()
        {
            String english = string.Empty;
            String localised = string.Empty;
            GetHelpFile(out english, out localised);
            ShowHelpFile(english, localised, string.Empty);
        }
        
        private static void ShowHelpFile(string englishHelpFile, String localisedHelpFile, string keyword)
        {
            // Nothing is shown when neither file exists, and a null or empty keyword opens the
            // file without index navigation.
            if (File.Exists(localisedHelpFile))
            {
                if (keyword != null && keyword != string.Empty)
                {
                    System.Windows.Forms.Help.ShowHelp(null, localisedHelpFile, System.Windows.Forms.HelpNavigator.KeywordIndex, keyword);
                }
                else
                {
                    System.Windows.Forms.Help.ShowHelp(null, localisedHelpFile);
                }
            }
            else if (File.Exists(englishHelpFile))
            {
                if (keyword != null && keyword != string.Empty)
                {
                    System.Windows.Forms.Help.ShowHelp(null, englishHelpFile, System.Windows.Forms.HelpNavigator.KeywordIndex, keyword);
                }
                else
                {
                    System.Windows.Forms.Help.ShowHelp(null, englishHelpFile);
                }
            }
        }
        
        private static void GetHelpFile(out String english,out String localised)
        {
            String location = ComponentManager.Singleton.RootFolder + "\\Online Help\\";
            String file = "AC30.chm";

            CultureInfo ci;
            // The culture comes from the current thread when the environment starts with the
            // operating system's culture, otherwise from its configured startup culture.
            if (ComponentManager.Singleton.SameStartupCultureAsOS)
                ci = System.Threading.Thread.CurrentThread.CurrentCulture;
            else
                ci = ComponentManager.Singleton.SpecificStartupCulture;

            String lang = ci.Name;
            String path = String.Empty;
            // Culture names are cut to their language part, so de-DE gives de and the path Online
            // Help\de\AC30.chm under the root folder, while zh-CHS keeps its full name as the
            // folder.
            if (lang != "zh-CHS")
                path = lang.Split('-')[0];
            else
                path = lang;
            localised = location + path + "\\" + file;
            english = location + "en" + "\\" + file;
        }
    }
}
