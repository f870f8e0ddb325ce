/*
 * Keeps a list of status messages and tells listeners about changes through one static event
 * shared by all instances. The event is raised with a null sender each time MessageListChanged is
 * assigned. RegisterMessage, UnregisterMessage and Clear raise it at once. PostMessage instead
 * restarts a 100 ms DispatcherTimer whose tick raises it and stops the timer, so a burst of posts
 * yields one notification. Messages yields copies, newest first.
 */
using System.Collections.Generic;
using System.Windows.Threading;
using System;

namespace SeldeTro.StatusMessage
{
    public delegate void NotifyMsgListChangedEventHandler(object sender, NotifyMsgListChangedEventArgs e);

    public class NotifyMsgListChangedEventArgs : EventArgs
    {
    }

    public class StatusMessagesManager
    {
        public static event NotifyMsgListChangedEventHandler NotifyMsgListChangedEvent;

        public void Clear()
        {
            msgList.Clear();
            MessageListChanged = true;
        }

        public bool HasMsgs { get { return msgList.Count > 0; } }

        public bool ContainsField(string message)
        {
            // A null message returns false without searching; otherwise each stored message is
            // compared by string equality.
            if (message != null && msgList.Exists(delegate(StatusMessageInfo x)
            {
                return x.Message == message;
            })) return true;
            else
                return false;
        }

        public IEnumerable<StatusMessageInfo> Messages
        {
            get
            {
                if (msgList.Count > 0)
                {
                    // Walks the list from the end so the latest message comes first; registering A
                    // then B yields B, then A, each as a new StatusMessageInfo.
                    for (int i = msgList.Count - 1; i >= 0; i--)
                    {
                        yield return new StatusMessageInfo(msgList[i].Type, msgList[i].Message);
                    }
                }
            }
        }

        public void PostMessage(StatusMsgType type, string message)
        {
            msgList.Add(new StatusMessageInfo(type, message));
            DisplayMessageReport();
        }
        public void RegisterMessage(StatusMsgType type, string message)
        {
            msgList.Add(new StatusMessageInfo(type, message));
            MessageListChanged = true;
        }

        public void UnregisterMessage(string message)
        {
            // Removes only the first message with equal text, and the change event fires even when
            // nothing matched.
            int foundIndex = msgList.FindIndex(delegate(StatusMessageInfo x)
            {
                return x.Message == message;
            });
            if (foundIndex >= 0)
                msgList.RemoveAt(foundIndex);
            MessageListChanged = true;
        }

        List<StatusMessageInfo> msgList = new List<StatusMessageInfo>();
        private bool bMsgListChanged = false;

        public bool MessageListChanged
        {
            get { return bMsgListChanged; }
            set
            {
                bMsgListChanged = value;
                // Every assignment raises the event, even setting false or the same value; the
                // sender is null because the event is static.
                if (NotifyMsgListChangedEvent != null)
                    NotifyMsgListChangedEvent(null, new NotifyMsgListChangedEventArgs());
            }
        }

        private DispatcherTimer timer;

        private void DisplayMessageReport()
        {
            // The timer is created once per instance and reused; stopping it before restarting
            // pushes the notification back by another 100 ms.
            if (timer == null)
            {
                // A DispatcherTimer ticks on the dispatcher of the thread that creates it, here
                // the thread of the first PostMessage call.
                timer = new DispatcherTimer(DispatcherPriority.Normal);
                timer.Tick += new EventHandler(OnPopupTimeOut);
            }
            else
                timer.Stop();

            timer.Interval = TimeSpan.FromMilliseconds(100);
            timer.Start();
        }

        private void OnPopupTimeOut(object sender, EventArgs e)
        {
            MessageListChanged = true;
            if (timer != null)
            {
                timer.Stop();
            }
        }

    }
}
