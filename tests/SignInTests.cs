using BelveVo.Controller;
using BelveVo.Controller.Events;
using BelveVo.Controller.Settings;
using BelveVo.Controller.SynoRiaService.Requests;
using BelveVo.View.AccountWizard;
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SkyPath.Tests
{
    /// <summary>
    /// The account setup page as the wizard drives it: fields filled, Next, then the answer through
    /// UpdateNavigation (from the request thread through BeginInvoke, so messages are pumped here).
    /// </summary>
    [Collection("Program")]
    public class SignInTests
    {
        public SignInTests(ProgramFixture fixture)
        {
        }

        [Fact]
        public void AccountPageRefusesEmptyAndWrongAndStoresTheGoodAccount()
        {
            Services.ImageService.Logout();
            using (new SynoRiaStub("--user demo:demo"))
            using (var page = new AccountPage())
            {
                var handle = page.Handle;
                page.LoadPage();
                var boxes = page.Controls.OfType<TextBox>().ToArray();
                boxes[0].Text = "demo";

                Assert.True(Next(page), "an empty password is refused before any request");
                Assert.False(page.PageValid);

                boxes[1].Text = "wrong";
                Assert.False(Next(page));
                Assert.False(page.PageValid);
                Assert.False(string.IsNullOrEmpty(page.ValidationMessage));

                boxes[1].Text = "demo";
                Next(page);
                Assert.True(page.PageValid);
                page.Save();
            }

            Assert.Equal("demo", Preferences.UserName);
            Assert.NotEqual("demo", Storage.GetValue("pwd"));
            // The program then signs in with what was stored.
            using (new SynoRiaStub("--user demo:demo"))
                Assert.False(string.IsNullOrEmpty(FirstSyncTests.Answer(new Login(Preferences.UserName, Preferences.Password)).UserId));
            Services.ImageService.Logout();
        }

        /// <summary>
        /// Next as the wizard clicks it; true when the check ended before OnNextClick returned.
        /// </summary>
        private static bool Next(AccountPage page)
        {
            var done = false;
            EventHandler<BooleanEventArgs> handler = (sender, e) => done |= e.Data;
            page.UpdateNavigation += handler;
            page.OnNextClick();
            var atOnce = done;
            for (var until = DateTime.Now.AddSeconds(30); !done && DateTime.Now < until; Thread.Sleep(10))
                Application.DoEvents();
            page.UpdateNavigation -= handler;
            Assert.True(done, "the check ended");
            return atOnce;
        }
    }
}
