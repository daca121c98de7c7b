// Stands in for the console's Guide of Microsoft.Xna.Framework.GamerServices: message boxes and
// messages are written to standard output and complete at once, the marketplace sells nothing,
// and the game always runs as a trial (unpaid).
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Error,
    }

    public static class Guide
    {
        /// <summary>
        /// True: the game is unpaid. Nothing in the game sets it; only a test may.
        /// </summary>
        public static bool IsTrialMode { get; set; } = true;

        /// <summary>
        /// Every box completes as soon as it is shown, so the Guide is never open.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            return ShowMessageBox("player " + player, title, text, buttons, focusButton, icon, callback, state);
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            return ShowMessageBox("any player", title, text, buttons, focusButton, icon, callback, state);
        }

        /// <summary>
        /// Answers the button that had the focus, which is the one a box chooses when it completes.
        /// </summary>
        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)((CompletedAsyncResult)result).Value;
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("[Guide] Marketplace (player " + player + "): nothing can be bought here.");
        }

        public static void ShowComposeMessage(PlayerIndex player, string text, IEnumerable<Gamer> recipients)
        {
            List<string> names = new List<string>();
            if (recipients != null)
            {
                foreach (Gamer gamer in recipients)
                {
                    names.Add(gamer.Gamertag);
                }
            }
            Console.WriteLine("[Guide] Message (player " + player + ") to " + names.Count + " friend(s): " + String.Join(", ", names));
            Console.WriteLine("[Guide]   " + text);
        }

        static IAsyncResult ShowMessageBox(string who, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            List<string> labels = new List<string>(buttons);
            Console.WriteLine("[Guide] Message box (" + who + ", icon " + icon + "): " + title);
            Console.WriteLine("[Guide]   " + text);
            Console.WriteLine("[Guide]   Buttons: [" + String.Join("] [", labels) + "], chosen: " + (focusButton < labels.Count ? labels[focusButton] : "none"));

            CompletedAsyncResult result = new CompletedAsyncResult(state, (int?)focusButton);
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }
    }

    /// <summary>
    /// The result of a call that completed before it returned; Value holds what its End call answers.
    /// </summary>
    internal sealed class CompletedAsyncResult : IAsyncResult
    {
        ManualResetEvent waitHandle;

        public CompletedAsyncResult(object state, object value)
        {
            AsyncState = state;
            Value = value;
        }

        public object AsyncState { get; private set; }

        public object Value { get; private set; }

        public bool CompletedSynchronously
        {
            get { return true; }
        }

        public bool IsCompleted
        {
            get { return true; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                if (waitHandle == null)
                {
                    waitHandle = new ManualResetEvent(true);
                }
                return waitHandle;
            }
        }
    }
}
