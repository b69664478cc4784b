/*
 * Relays received and acknowledged messages from an IMessaging source as its own events, with
 * itself as the sender, so listeners only need to subscribe to this handler.
 */
using System;

using ORDERMAN.OmanDRV.Hermes.Messaging;

namespace KassePelrivexOrdermanSol
{
    public class MessagingHandler
    {
        #region Events

        public event EventHandler<ReceivedMessageEventArgs> ReceivedMessage;
        public event EventHandler<MessageAcknowledgedEventArgs> ConfirmedMessage;

        #endregion Events

        #region Methods

        /// <summary>
        /// Each call adds another subscription, so connecting the same source twice forwards every
        /// message twice.
        /// </summary>
        public void Connect(IMessaging messaging)
        {
            messaging.ReceivedMessage += new EventHandler<ReceivedMessageEventArgs>(messaging_ReceivedMessage);
            messaging.MessageAcknowledged += new EventHandler<MessageAcknowledgedEventArgs>(messaging_ConfirmedMessage);
        }

        private void messaging_ReceivedMessage(object sender, ReceivedMessageEventArgs e)
        {
            // The null check skips forwarding when nobody has subscribed.
            if (ReceivedMessage != null) ReceivedMessage(this, e);
        }

        private void messaging_ConfirmedMessage(object sender, MessageAcknowledgedEventArgs e)
        {
            if (ConfirmedMessage != null) ConfirmedMessage(this, e);
        }

        #endregion Methods
    }
}
