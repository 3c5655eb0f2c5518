using BelveVo.Controller.Events;
using BelveVo.Controller.SynoRiaService;
using BelveVo.Controller.SynoRiaService.Requests;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using Xunit;
using Texts = SkyPath.Properties.Resources;

namespace SkyPath.Tests
{
    /// <summary>
    /// How the requests read the image service's replies: each reply is handed to the request's
    /// own handler as its transport hands it on.
    /// </summary>
    [Collection("Program")]
    public class RepliesTests
    {
        public RepliesTests(ProgramFixture fixture)
        {
        }

        [Fact]
        public void RepliesThatCannotBeReadAreFailures()
        {
            var folder = new SynoRiaFolder(new JavaScriptObject
            {
                [Texts.SkyPathSynoRiaFolderIdKey] = "7", [Texts.SkyPathFoldersTitleKey] = "Trip", [Texts.SkyPathFoldersGalleryKey] = "g7"
            });
            // A status that is not a number, where the account's numbers are read.
            Assert.True(Fails(new AccountInfo("1"), "{\"" + Texts.SkyPathSynoRiaStatusKey + "\":\"true\"}"));
            // An error page in place of JSON.
            foreach (var request in new ServerRequest[]
            {
                new AddMediaToFolder(folder, new List<SynoRiaMedia>(), "1"), new DeleteFolder(folder, "1", 1),
                new RenameMedia(null, "b.jpg", "5", "1"), new DeleteMediaFromFolder(folder, new List<long>(), "1", 1)
            })
                Assert.True(Fails(request, "<html>Service unavailable</html>"), request.GetType().Name);
        }

        [Fact]
        public void NewerMediaItemsWithoutVisibilityOrImageAreRead()
        {
            var media = new SynoRiaMedia(new JavaScriptObject
            {
                [Texts.SkyPathSynoRiaMediaIdKey] = "5", [Texts.SkyPathSynoRiaTimestampKey] = "2026-12-14 10:00:00",
                [Texts.SkyPathSynoRiaFilesKey] = new JavaScriptObject { [Texts.SkyPathSynoRiaServerKey] = "2" }
            });
            Assert.Equal(5, media.Id);
            Assert.Equal(2, media.Server);
            Assert.False(media.IsHidden);
            Assert.Null(media.FileName);
        }

        /// <summary>
        /// True when the request reports a failure for the reply, and no success.
        /// </summary>
        private static bool Fails(ServerRequest request, string reply)
        {
            bool failed = false, succeeded = false;
            request.GetType().GetEvent("OnFailedRequest").AddEventHandler(request, (EventHandler)((sender, e) => failed = true));
            request.GetType().GetEvent("OnSuccessRequest").AddEventHandler(request, (EventHandler)((sender, e) => succeeded = true));
            var onSuccess = (EventHandler<WebResponseEventArgs>)typeof(ServerRequest)
                .GetField("OnSuccess", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(request);
            onSuccess(request, new WebResponseEventArgs(reply, null, ""));
            return failed && !succeeded;
        }
    }
}
