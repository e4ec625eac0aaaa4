/*
 * Shows a translucent blue panel at the top centre of the shared view controller's view, holding a
 * range-and-bearing label and a menu button that calls settings_cb. show_distance builds and fades
 * in the panel once, then only updates the label; hide_distance fades it out and removes it, so
 * the next show_distance builds a new one.
 */
using System;
using CoreGraphics;
using UIKit;
using Foundation;

namespace LordaRel.IOSLib
{
	public class CalipersNative
	{
		CalipersController controller;
		public Action settings_cb;

		UIView status_view;
		UILabel status_label;

		public CalipersNative( CalipersController controller )
		{
			this.controller = controller;
		}

		public void show_distance( float distance, LLBearing bearing )
		{
			if( status_view == null )
			{
				var parent = ExtraUI.instance.VC.View;
				var width = 400;

				// Centred horizontally: a 1000-point-wide parent gives x = (1000 - 400) / 2 = 300,
				// and the flexible side margins keep it centred on resize.
				status_view = new UIView( new CGRect( (parent.Bounds.Width - width) / 2, 33, width, 44 ) );
				status_view.AutoresizingMask = UIViewAutoresizing.FlexibleLeftMargin | UIViewAutoresizing.FlexibleRightMargin;
				status_view.Layer.CornerRadius = 10;
				status_view.BackgroundColor = UIColor.FromRGBA( 0.0f, 0.0f, 1.0f, 0.8f );
				
				status_label = new UILabel( new CGRect( 25, 12, 220, 20 ) );
				status_label.AutoresizingMask = UIViewAutoresizing.FlexibleLeftMargin | UIViewAutoresizing.FlexibleRightMargin;
				status_label.TextAlignment = UITextAlignment.Right;
				status_label.TextColor = UIColor.White;
				status_label.Font = UIFont.SystemFontOfSize( 22 );
				status_view.AddSubview( status_label );

				var settings_button = new UIButton( UIButtonType.Custom );
				settings_button.Frame = new CGRect( width - 40, 2, 40, 40 );
				settings_button.SetImage( UIImage.FromFile( "menu_plain.png" ), UIControlState.Normal );
				settings_button.AutoresizingMask = UIViewAutoresizing.FlexibleRightMargin;
				settings_button.TouchUpInside += ( o, e ) => 
				{
					// settings_cb is read at tap time, so it can be set after the panel is built.
					if( this.settings_cb != null )
						this.settings_cb();
				};
				status_view.AddSubview( settings_button );
				
				parent.AddSubview( status_view );

				// fade in.
				status_view.Alpha = 0;
				var v = status_view;
				UIView.Animate( 0.2, () => { v.Alpha = 1; } , () => { } );
			}
			status_label.Text = NavCalc.FormatRangeBearing( distance, bearing );
		}

		public void hide_distance()
		{
			if( status_view == null )
				return;
			
			var v = status_view;
			// Cleared before the animation so a show_distance during the fade builds a new panel
			// instead of reusing the one being removed.
			status_view = null;

			// fade out and remove.
			UIView.Animate( 0.2, () => { v.Alpha = 0; } , () => { v.RemoveFromSuperview(); } );
		}


		static Action ly = null;
		public static void set_alpha( float alpha )
		{
		}
	}
}
