/*
 * Collects each GPS fix into an in-memory recent-points model, queues it for saving and forwards
 * it to the live track display. The constructor registers itself as the static instance and with
 * Navigation, then starts an async track load. tm_add_location is the per-fix entry point; it
 * drops the fix when tracking_lock is busy. tm_store_real swaps out the queued list under the same
 * lock and appends it to the model's file, once the elapsed-time check has set store_asap.
 */
using System;
using FenneRo;
using OBLADOR;
using System.Threading;
using System.Collections.Generic;
using UIKit;
using MonoTouch.Dialog;
using Newtonsoft.Json;
using FenneRo.Extensions;

namespace LordaRel.IOSLib
{
	public class TrackingModule
	{
		public static TrackingModule instance;

		Background bg;

		public TrackController   loading_track;
		public TrackController   live_track;
		public LLPointD  cur_location;
		public LLPointD  last_location;
		public TrackModel        recent_locations;
		/// <summary>
		/// Used only as a Monitor object. Monitor is reentrant, so the nested lock at 511 succeeds
		/// when called through tm_add_location.
		/// </summary>
		public string tracking_lock = "any_object";
		public List<TrackPoint>  pts_to_save = new List<TrackPoint>();
		public int               n_pts_to_save;
		private bool             recent_loaded = false;
		private int              store_every = 30;
		private int              last_store;
		private bool       store_asap;
		public bool              reset_soon;

		public TrackingModule(Background bg) {
			this.bg = bg;
			instance = this;		
			
			recent_locations            = new TrackModel(1, TRACKLOAD.N_TAIL, 10);
			// Backdates the last store by 20 so the first save is due after about 10 time units
			// instead of 30. Example: time 1000 gives 980, and a save is due once the time passes
			// 1010.
			last_store                  = clib.time() - (store_every - 10);
			recent_loaded               = true;
			Navigation.the_track_module = this;
			Navigation.track_load_async(1);
		}
		public void init(bool test) {
		}
		
		public void tm_reload(int type) {
			lock(tracking_lock) {
				if(live_track != null) {
					live_track.kill();
					live_track = null;
					// A reload happens only when a live track exists; with none, the call does
					// nothing.
					Navigation.track_load_async(type);
				}
			}
		}
		
		public void refresh_display() {
			if(live_track == null) return;
			live_track.refresh_display();
		}

		/******************************************************/
		/*** The heartbeat of tracking                      ***/
		/******************************************************/
		public void tm_add_location(LLPointD pt, float acc) {
			
			if(! recent_loaded) return;	
						
			// This check does not block. If a save swap or a reload holds the lock, the fix is
			// dropped rather than queued.
			if(System.Threading.Monitor.TryEnter(tracking_lock)) {
				tm_add_location_real(pt, acc);
				System.Threading.Monitor.Exit(tracking_lock); 
			}
		}
		public void tm_add_location_real(LLPointD pt, float acc) {
			cur_location              = pt;
			TrackPoint latest_tp      = new TrackPoint(pt.lat, pt.lon, acc, DateTime.Now, DateTime.Now.to_unix_date());
			
			if(! recent_loaded) {
				return;
			}
			
			// Runs before the disabled checks, so a pending reset empties the file and the list
			// even while GPS is off.
			if(reset_soon) {
				System.IO.File.Delete(recent_locations.fname);
				System.IO.File.Create(recent_locations.fname).Dispose();
				LordaRel.IOSLib.Chart.app_abort();
				recent_locations.pt_list = new List<TrackPoint>();
				reset_soon = false;
			}		
			
			// check for locations that we don't want to display on the map
			if(SceneController.gps_disabled) {
				return;
			}
			
			if(SceneController.track_disabled) {
				return;
			}
                
			// check for a dupe
			TrackPoint last = recent_locations.last_point();
			if(last != null) {
				// Exact coordinate equality with the last kept point: a fix at the same position
				// with a newer time is discarded.
				if(latest_tp.lat == last.lat && latest_tp.lon == last.lon) {
					return;
				} else {
					clib.imsg("TRACKPOINT: NOT SAME (storing)");            
				}
			}

			bool num_points_changed = false;
			recent_locations.trackmodel_append(latest_tp, out num_points_changed);
		
			// accumulate the point for saving
			lock(tracking_lock) {
				pts_to_save.Add(latest_tp);
				n_pts_to_save = pts_to_save.Count;
			}

			// check for time to save
			if(! store_asap) {
				// Example: with last_store 980 and store_every 30, the flag is set once the time
				// exceeds 1010.
				if(last_store + store_every < clib.time()) {
					store_asap = true;
				}
			}
			
			// send it off for display
			if(live_track != null) {
			    live_track.view_append_one_point(latest_tp);
			}
		}
		
		/******************************************************/
		/*** Store points to GPX File (called in a timer)   ***/
		/*** And also from the app delegate 'save and quit  ***/
		/******************************************************/
		public void tm_store_real() {
			// Reads the count without the lock as a cheap early exit.
			if(n_pts_to_save == 0) return;
			if(!store_asap) return;
            List<TrackPoint> old_pts_to_save;
            // The list is swapped under the lock so the slow file append runs outside it, letting
            // new fixes keep acquiring the lock during the write.
            lock(tracking_lock) {
                old_pts_to_save = pts_to_save;
                pts_to_save     = new List<TrackPoint>();
                n_pts_to_save   = 0;
                store_asap      = false;
            }
			Log.imsg("*** SAVING START ({0} points) ***", old_pts_to_save.Count);
			TrackLoader.append(recent_locations.fname, old_pts_to_save);
			last_store = clib.time();
			Log.imsg("*** SAVING STOP ***");
		}
		
        /// <summary>
        /// Does nothing until a TrackingModule has been constructed.
        /// </summary>
        public static void tm_persist_if_dirty() {
            if(instance == null) return;
            instance.tm_store_real();
        }
        
		public static LLPointD tm_vessel_location() {
			if(instance == null) {
				return new LLPointD(0.0,0.0);
			}
			LLPointD location = instance.cur_location;
			// Treats either coordinate being 0 as unset. It then falls back to the last recent
			// point, or returns the zero location if there is none.
			if(location.lon != 0.0 && location.lat != 0.0) {
				return location;
			}
			TrackPoint tp = instance.recent_locations.last_point();
			if(tp != null) {
				location = new LLPointD(tp.lat, tp.lon);
			}
			return location;
		}
	}
}
