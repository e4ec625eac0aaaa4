/*
 * Side menu panel that closes on any tap, forwards menu buttons to ExtraUI, mails the recorded
 * track as a JSON attachment and asks for confirmation before flagging the track for reset. The
 * static showing flag is true from view load until the view disappears.
 */
using System;
using Foundation;
using UIKit;
using MessageUI;
using FenneRo;
using OBLADOR;
using Newtonsoft.Json;

namespace LordaRel.IOSLib
{
    [Register("PanelVC")]
    public class PanelVC : UIViewController
    {
        ExtraUI extraUI;
        public static bool showing = false;
        public static PanelVC instance;
        MFMailComposeViewController email_vc;

        public PanelVC(ExtraUI extraUI) : base("PanelVC", null)
        {
            instance = this;
            this.extraUI = extraUI;
        }

        public override void DidReceiveMemoryWarning()
        {
            base.DidReceiveMemoryWarning();
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // The recognizer covers the whole view, so any tap on the panel hides it.
            var giveClose = new UITapGestureRecognizer(
                (_) => {
                    CloseAction(null);
                }
            );
            View.AddGestureRecognizer(giveClose);

            showing = true;
        }

        public override void ViewDidDisappear(bool animated)
        {
            base.ViewDidDisappear(animated);

            showing = false;
        }

        [Action("CloseAction:")]
        void CloseAction(NSObject sender)
        {
            extraUI.LeftPanelHide();
        }

        [Action("menuAction:")]
        void menuAction(NSObject sender)
        {
            extraUI.MenuAction((int)((sender as UIButton).Tag));
        }

        [Action("exportNowAction:")]
        void exportNowAction(NSObject sender)
        {
            string filepath = "track.txt";
            // Serializes the track's point list to JSON. The file name is used only to pick the
            // MIME type and to name the attachment.
            var json = JsonConvert.SerializeObject(Navigation.the_track_controller.model.pt_list);
            var data = NSData.FromString(json);

            // Nothing happens when the device has no mail account set up.
            if (!MFMailComposeViewController.CanSendMail)
                return;

            email_vc = new MFMailComposeViewController();
            email_vc.SetToRecipients(new string[] { "tracks@example.com" });
            email_vc.SetSubject("track");
            email_vc.AddAttachmentData(data, Mime.content_type(filepath), clib.fileonly(filepath));

            // Dismisses the composer whatever the outcome: sent, saved, cancelled or failed.
            email_vc.Finished += (object s, MFComposeResultEventArgs args) =>
            {
                args.Controller.DismissViewController(true, () =>
                {
                });
            };

            this.PresentViewController(email_vc, true, () =>
            {
            });
        }

        [Action("trackResetAction:")]
        void trackResetAction(NSObject sender)
        {
            Dlg.Confirm("Delete the track", "This cannot be undone. You will need to restart NavApp after pressing OK.", (bool ok) => {
                if (!ok)
                    return;

                // Only sets a flag. The track itself is cleared later by TrackingModule, which is
                // why the prompt tells the user to restart.
                TrackingModule.instance.reset_soon = true;
            });
        }

        void ReleaseDesignerOutlets()
        {
        }
    }
}
