/*
 * Tests check that Messenger delivers a message only when both its token and its registered type
 * match, and that each Unregister overload stops delivery.
 */
using IrAnalysisTools.Models;
using messenger;
using Xunit;

namespace IrAnalysisTools.Tests
{
    public class MessengerTests
    {
        [Fact]
        public void MessageReachesOnlyRecipientsOfItsTokenAndType()
        {
            var messenger = new Messenger();
            var received = new List<string>();
            // Distinct recipient objects keep the three registrations apart.
            object sameToken = new object(), otherToken = new object(), otherType = new object();
            messenger.Register<string>(sameToken, MessengerTokens.OnFileSelected, m => received.Add("same:" + m));
            messenger.Register<string>(otherToken, MessengerTokens.OnFileClicked, m => received.Add("token:" + m));
            // Same token but registered as object: Send<string> does not reach it, so the type
            // must match exactly.
            messenger.Register<object>(otherType, MessengerTokens.OnFileSelected, m => received.Add("type:" + m));

            messenger.Send<string>("a.jpg", MessengerTokens.OnFileSelected);

            Assert.Equal(new[] { "same:a.jpg" }, received);
        }

        [Fact]
        public void UnregisteredRecipientNoLongerReceives()
        {
            var messenger = new Messenger();
            int count = 0;
            Action<bool> show = b => count++;
            object byToken = new object(), byAction = new object();
            messenger.Register<bool>(byToken, MessengerTokens.OnMainWindowShow, show);
            // One action is shared by two recipients, so each must be removed on its own.
            messenger.Register<bool>(byAction, MessengerTokens.OnMainWindowShow, show);

            messenger.Unregister<bool>(byToken, MessengerTokens.OnMainWindowShow);
            // This overload also names the action; the one above removes by recipient and token
            // only.
            messenger.Unregister<bool>(byAction, MessengerTokens.OnMainWindowShow, show);
            messenger.Send(true, MessengerTokens.OnMainWindowShow);

            // Zero proves that neither registration fired.
            Assert.Equal(0, count);
        }
    }
}
