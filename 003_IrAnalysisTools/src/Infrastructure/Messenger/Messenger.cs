/*
 * Keeps recipient registrations in one locked list, each keyed by message type, optional token and
 * whether derived message types count. Send picks the matching registrations, copies them under
 * the lock, and invokes them outside it. Recipients are held until an Unregister call removes
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace messenger
{
    /// <summary>
    /// Delivers a message to the recipients registered for its type and token.
    /// </summary>
    public class Messenger : IMessenger
    {
        /// <summary>
        /// One handler for one message type. Token null means the untokened channel.
        /// </summary>
        private class Registration
        {
            public object Recipient;
            public object Token;
            public Type MessageType;
            public bool DerivedToo;
            public Delegate Action;
        }

        /// <summary>
        /// Shared by every Register, Send and Unregister call and always accessed under its lock.
        /// </summary>
        private readonly List<Registration> registrations = new List<Registration>();

        public static Messenger Default { get; } = new Messenger();

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            Register(recipient, null, false, action);
        }

        public void Register<TMessage>(object recipient, bool receiveDerivedMessagesToo, Action<TMessage> action)
        {
            Register(recipient, null, receiveDerivedMessagesToo, action);
        }

        public void Register<TMessage>(object recipient, object token, Action<TMessage> action)
        {
            Register(recipient, token, false, action);
        }

        private void Register<TMessage>(object recipient, object token, bool derivedToo, Action<TMessage> action)
        {
            lock (registrations)
            {
                // Duplicates are not checked, so registering twice delivers twice.
                registrations.Add(new Registration { Recipient = recipient, Token = token, MessageType = typeof(TMessage), DerivedToo = derivedToo, Action = action });
            }
        }

        public void Send<TMessage>(TMessage message)
        {
            Deliver(message, null, null);
        }

        public void Send<TMessage, TTarget>(TMessage message)
        {
            Deliver(message, null, typeof(TTarget));
        }

        public void Send<TMessage>(TMessage message, object token)
        {
            Deliver(message, token, null);
        }

        private void Deliver<TMessage>(TMessage message, object token, Type targetType)
        {
            List<Registration> receivers;
            lock (registrations)
            {
                // Tokens must be equal, so a null token matches only null. The type must match
                // exactly unless DerivedToo allows a subclass. The target type, if given, filters
                // by recipient.
                receivers = registrations.Where(r => Equals(r.Token, token)
                    && (r.MessageType == typeof(TMessage) || (r.DerivedToo && r.MessageType.IsAssignableFrom(typeof(TMessage))))
                    && (targetType == null || targetType.IsInstanceOfType(r.Recipient))).ToList();
            }
            // Handlers run on the copied list, so they may register or unregister during delivery.
            foreach (Registration r in receivers)
            {
                // DynamicInvoke wraps handler exceptions in TargetInvocationException, and later
                // handlers are skipped.
                r.Action.DynamicInvoke(message);
            }
        }

        public void Unregister(object recipient)
        {
            Remove(r => r.Recipient == recipient);
        }

        public void Unregister<TMessage>(object recipient)
        {
            // Removes every registration of this type for the recipient, whatever its token.
            Remove(r => r.Recipient == recipient && r.MessageType == typeof(TMessage));
        }

        public void Unregister<TMessage>(object recipient, Action<TMessage> action)
        {
            Remove(r => r.Recipient == recipient && r.MessageType == typeof(TMessage) && Equals(r.Action, action));
        }

        public void Unregister<TMessage>(object recipient, object token)
        {
            Remove(r => r.Recipient == recipient && r.MessageType == typeof(TMessage) && Equals(r.Token, token));
        }

        public void Unregister<TMessage>(object recipient, object token, Action<TMessage> action)
        {
            Remove(r => r.Recipient == recipient && r.MessageType == typeof(TMessage) && Equals(r.Token, token) && Equals(r.Action, action));
        }

        private void Remove(Predicate<Registration> match)
        {
            lock (registrations)
            {
                // Removes all matches, so duplicate registrations go together.
                registrations.RemoveAll(match);
            }
        }
    }
}
