/*
 * Drives the running program's uploader window through reflection. It opens the window from the
 * tray, hands files to its private OnDragDrop, switches the library list, link type and size
 * slider, and calls its private click handlers, reading the results from private controls on the
 * UI thread. The main test checks where dropped files upload, the link text for every type and
 * size against Link, and the select, account and clear buttons. A second test checks that
 * RequestsQueue hands out uploads of files in Uploader.PendingFiles first.
 */
using BelveVo.Controller;
using BelveVo.Controller.Settings;
using BelveVo.Controller.SynoRiaService;
using BelveVo.Controller.SynoRiaService.Requests;
using BelveVo.Controller.SyncService;
using BelveVo.Database;
using BelveVo.View.Uploader;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Texts = SkyPath.Properties.Resources;

namespace SkyPath.Tests
{
    /// <summary>
    /// The uploader window, opened from the tray of the running program (signed in to the SynoRia
    /// stand-in); files are handed to the form's own drop handler.
    /// </summary>
    [Collection("Program")]
    public class UploaderTests : RunningProgram
    {
        /// <summary>
        /// Assigned inside the wait in the test, once Uploader's private _form exists and is
        /// visible.
        /// </summary>
        private UploaderForm _form;

        public UploaderTests(ProgramFixture fixture) : base(fixture) { }

        [Fact]
        public void DroppedImagesLandInTheirLibraryAndGiveTheirLinks()
        {
            UI(Item(Texts.TrayItem_ShowUploader).PerformClick);
            // Polls because the click creates and shows the form; Visible is read on the UI
            // thread.
            Assert.True(Until(() => (_form = (UploaderForm)typeof(Uploader).GetField("_form", Private).GetValue(Services.Uploader)) != null
                && UI(() => _form.Visible)));

            var notes = Path.Combine(_fixture.Home, "notes.txt");
            File.WriteAllText(notes, "not an image");
            // notes.txt is not an image, and below it is checked not to be copied into the
            // library.
            Drop(Image("sunset.jpg"), notes);
            // The library's own copy, dropped while it is pending, is in the list already.
            Drop(Path.Combine(_fixture.SyncFolder, "sunset.jpg"));
            // One link only, because the library copy of sunset.jpg does not add a second entry.
            Assert.True(Until(() => Links().Length == 1));
            // Opening the list refreshes it; Holiday came with the sync after the form was made.
            Click("OnLibraryComboBoxOpening");
            // The item text carries three leading spaces, as the list shows it.
            UI(() => Field<ComboBox>("libraryComboBox").SelectedItem = "   Holiday");
            Drop(Image("beach.png", ImageFormat.Png));
            Assert.True(Until(() => Links().Length == 2));
            // Two uploaded out of the two images dropped.
            Assert.Equal("2 / 2", UI(() => Field<Label>("numberOfUploadedFiles").Text));
            Assert.False(File.Exists(Path.Combine(_fixture.SyncFolder, "notes.txt")));
            // The thumbnail keys are paths; only their file names are compared, sorted.
            Assert.Equal(new[] { "beach.png", "sunset.jpg" }, UI(() => _form.Thumbnails.Keys.Select(Path.GetFileName).OrderBy(k => k).ToArray()));

            // The album's image is moved into its folder after the upload.
            var inAlbum = Path.Combine("Holiday", "beach.png");
            // While the row is missing, ?. yields null and the comparison is false, so polling
            // goes on.
            Assert.True(Until(() => DB.FindImageByRelativePath(inAlbum, true)?.State == (long)DB.DB_FileObjectState.Ready));
            var login = FirstSyncTests.Answer(new Login("demo", "demo"));
            var media = FirstSyncTests.Answer(new MediaList(login.UserId)).Data.MediaList;
            var folders = FirstSyncTests.Answer(new FolderList("demo")).Data;
            var sunset = media.Single(m => m.OriginalFileName == "sunset.jpg");
            var beach = media.Single(m => m.OriginalFileName == "beach.png");
            // sunset.jpg was dropped before the library changed and stays at the root, folder 0.
            Assert.Equal(0, sunset.FolderId);
            Assert.Equal("Holiday", folders.GetFolder(beach.FolderId).DisplayName);

            // 4 link types times 5 sizes gives 20 checks; the type indices match Link's cases.
            for (var type = 0; type < 4; type++)
                for (var size = 0; size < 5; size++)
                {
                    UI(() => Field<ComboBox>("linksTypeComboBox").SelectedIndex = type);
                    SetSize(size);
                    // Links keep drop order: sunset first, then beach.
                    Assert.Equal(new[] { Link(sunset, type, size), Link(beach, type, size) }, Links());
                }

            // Unchecking a thumbnail drops its link.
            UI(() => typeof(Thumbnail).GetMethod("OnClick", Private).Invoke(_form.Thumbnails["sunset.jpg"], new object[] { EventArgs.Empty }));
            // After the loop, type 3 and size 4 are still selected, so the remaining beach link
            // uses them.
            Assert.Equal(new[] { Link(beach, 3, 4) }, Links());

            var box = Field<RichTextBox>("filesTextBox");
            Click("OnSelectAllClick");
            // Trimmed so that trailing whitespace between text and selection does not matter.
            Assert.Equal(UI(() => box.Text).Trim(), UI(() => box.SelectedText).Trim());
            Click("OnUnselectAllClick");
            Assert.Equal(0, UI(() => box.SelectionLength));
            Click("OnMyAccountButtonClicked");
            // Waiting for the final newline means the opener has finished writing the line before
            // it is read.
            Assert.True(Until(() => File.Exists(_opened) && File.ReadAllText(_opened).EndsWith("\n")));
            Assert.Equal(Services.ImageService.GetUserWebSiteUrl(), File.ReadAllLines(_opened).Last());
            Click("OnClearClick");
            Assert.Empty(Links());
            Assert.Empty(UI(() => _form.Thumbnails.Keys.ToArray()));
        }

        [Fact]
        public void PendingUploadsGoFirst()
        {
            // A queue of its own, apart from the program's.
            var queue = new RequestsQueue();
            var folder = Services.FileManager.Root;
            // The third argument is DataBaseId, which tells the dequeued requests apart.
            queue.Enqueue(new UploadMedia(Path.Combine(folder, "a.jpg"), "1", 1));
            queue.Enqueue(new UploadMedia(Path.Combine(folder, "Trip", "b.jpg"), "1", 2));
            var pending = Path.Combine("Trip", "b.jpg");
            // The key is the path relative to the root.
            Services.Uploader.PendingFiles[pending] = -1;
            try
            {
                // b.jpg was queued second but comes out first because its path is pending.
                Assert.Equal(2, ((UploadMedia)queue.Dequeue()).DataBaseId);
            }
            finally
            {
                // Removed in finally so the shared Uploader is left as found even when the assert
                // fails.
                Services.Uploader.PendingFiles.Remove(pending);
            }
            Assert.Equal(1, ((UploadMedia)queue.Dequeue()).DataBaseId);
        }

        /// <summary>
        /// The link rules: the image address names server, bucket and remote name, with the size's
        /// folder (none for full size); forum, alternative forum and site codes wrap it with the
        /// photo page's address.
        /// </summary>
        private static string Link(SynoRiaMedia m, int type, int size)
        {
            var image = "http://i" + m.Server + ".synoria.com/" + m.Bucket + "/"
                        + new[] { "thumb/", "small/", "medium/", "large/", "" }[size] + m.FileName;
            var page = "http://www.synoria.com/photo/" + m.Server + "/" + m.FileName;
            const string forumEnd = "[/URL]Uploaded with [URL=http://synoria.us]SynoRia.us[/URL]";
            // Type 0, and any value other than 1 to 3, gives the bare image address.
            switch (type)
            {
                case 1: return "[URL=" + page + "][IMG]" + image + "[/IMG]" + forumEnd;
                // Unlike type 1, the address goes in the IMG tag's attribute rather than between
                // the tags.
                case 2: return "[URL=" + page + "][IMG=" + image + "][/IMG]" + forumEnd;
                case 3:
                    return "<a target='_blank' title='SynoRia - Image And Video Hosting' href='" + page + "'><img src='" + image
                           + "' border='0'/></a><br>Uploaded with <a target='_blank' href='http://synoria.us'>SynoRia.us</a>";
                default: return image;
            }
        }

        private void Drop(params string[] files)
        {
            // A FileDrop entry holding the path array, the shape of a drop from a file manager.
            var data = new DataObject(DataFormats.FileDrop, files);
            // The parameter types pick the (object, DragEventArgs) overload; the position and key
            // state are zero.
            UI(() => typeof(UploaderForm).GetMethod("OnDragDrop", Private, null, new[] { typeof(object), typeof(DragEventArgs) }, null)
                .Invoke(_form, new object[] { _form, new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.All) }));
        }

        private void SetSize(int size)
        {
            var slider = Field<CustomTrackBar>("imageSizeTrackBar");
            UI(() =>
            {
                // Value is set, then FireValueChanged is called so the form rebuilds its links for
                // the new size.
                typeof(CustomTrackBar).GetProperty("Value").SetValue(slider, size);
                typeof(CustomTrackBar).GetMethod("FireValueChanged", Private).Invoke(slider, null);
            });
        }

        private void Click(string handler)
        {
            // Each named handler takes (object, EventArgs), and the form is passed as sender.
            UI(() => typeof(UploaderForm).GetMethod(handler, Private).Invoke(_form, new object[] { _form, EventArgs.Empty }));
        }

        private string[] Links()
        {
            // Empty pieces are dropped, so a trailing newline adds no empty link.
            return UI(() => Field<RichTextBox>("filesTextBox").Text)
                .Split('\n').Where(l => l.Length > 0).ToArray();
        }

        private T Field<T>(string name)
        {
            // Only the control reference is read here; its properties are read through UI.
            return (T)typeof(UploaderForm).GetField(name, Private).GetValue(_form);
        }
    }
}
