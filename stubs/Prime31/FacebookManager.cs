// Stand-in for the Prime31 Facebook plug-in: the events through which the Facebook session answers
// FacebookAndroid's calls. They are raised synchronously, inside the call that causes them.
using System;

namespace Prime31
{
    public static class FacebookManager
    {
        public static event Action sessionOpenedEvent;

        public static event Action<P31Error> loginFailedEvent;

        public static event Action reauthorizationSucceededEvent;

        public static event Action<P31Error> reauthorizationFailedEvent;

        /// <summary>
        /// The URL the dialog ended on; a published post carries "post_id=..." in it.
        /// </summary>
        public static event Action<string> dialogCompletedWithUrlEvent;

        public static event Action<P31Error> dialogFailedEvent;

        internal static void RaiseSessionOpened()
        {
            Action handler = sessionOpenedEvent;
            if (handler != null)
            {
                handler();
            }
        }

        internal static void RaiseLoginFailed(P31Error error)
        {
            Action<P31Error> handler = loginFailedEvent;
            if (handler != null)
            {
                handler(error);
            }
        }

        internal static void RaiseReauthorizationSucceeded()
        {
            Action handler = reauthorizationSucceededEvent;
            if (handler != null)
            {
                handler();
            }
        }

        internal static void RaiseReauthorizationFailed(P31Error error)
        {
            Action<P31Error> handler = reauthorizationFailedEvent;
            if (handler != null)
            {
                handler(error);
            }
        }

        internal static void RaiseDialogCompletedWithUrl(string url)
        {
            Action<string> handler = dialogCompletedWithUrlEvent;
            if (handler != null)
            {
                handler(url);
            }
        }

        internal static void RaiseDialogFailed(P31Error error)
        {
            Action<P31Error> handler = dialogFailedEvent;
            if (handler != null)
            {
                handler(error);
            }
        }
    }
}
