/*
 * Maps a tile source, zoom level and x/y coordinate to a download URL and a bucketed cache path
 * under PicDir, and builds the tile image the map shows. GetTileImage asks GeoTileDownloader for
 * the image, polls a Notifier-filled flag while a download runs, then wraps the result in a
 * failure, uncached or info overlay. Each completed download adds a log line to TileRecords under
 * a lock. tile_record_flush later writes these to per-container activity logs and size.dat totals,
 * which OverlaySuccessInfo reads back. Init must run first, since it sets PicDir and TileRecords.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using CoreGraphics;
using UIKit;
using System.Runtime.InteropServices;
using FenneRo;
using OBLADOR;

namespace LordaRel.IOSLib
{
	public class GeoTileCache
	{
		/// <summary>
		/// Root folder of the cache, ending in a slash; every path below is built by appending to
		/// it.
		/// </summary>
		static string PicDir;
		static List<tile_set> TileSets;
		/// <summary>
		/// Only used as the monitor object for TileRecords; it is replaced along with the
		/// dictionary only in Init.
		/// </summary>
		static string TileRecordLock;
		/// <summary>
		/// Pending activity lines keyed by container relpath, waiting for tile_record_flush.
		/// </summary>
		static Dictionary<string,List<log_record>> TileRecords;
		/// <summary>
		/// Tileset number used in every container path; Init registers a tile_set with the same id
		/// 1.
		/// </summary>
		static uint current_tileset = 1;
		static uint google_ver = 690;

		/// <summary>
		/// Shared between GetTileImage's polling loop and the Notifier callback; download_complete
		/// is read with Volatile.Read because another thread sets it.
		/// </summary>
		public class notify_result
		{
			public UIImage fetching_image;
			public bool fetching_404 = false;
			public bool download_complete = false;
		};
		public class Notifier : IImageUpdated
		{
			notify_result result;
			Action cb;

			public Notifier(notify_result cbo)
			{
				result = cbo;
			}
			public Notifier(Action cb)
			{
				this.cb = cb;
			}

			/// <summary>
			/// Called when a download finishes; logs time, level, x, y, version and size against
			/// the tile's container, then either sets the flag GetTileImage polls or runs the
			/// callback RetrieveImage supplied.
			/// </summary>
			void IImageUpdated.UpdatedImage(tile_spec TileSpec)
			{
				string logline = String.Format("{0} {1} {2} {3} {4} {5}",clib.time(),TileSpec.level,TileSpec.x,TileSpec.y,TileSpec.version,TileSpec.filesize);
				tile_record_add(TileSpec.container,logline,TileSpec.filesize);
				Console.WriteLine("TILE RECORD: {0}",logline);
				if(result!=null)
					result.download_complete = true;
				else if(cb!=null) {
					cb();
				}
			}
		};

		public GeoTileCache ()
		{
		}

		public static void Init()
		{
			// Creates the stash folder if needed; the trailing slash matters because callers
			// concatenate relpaths straight onto PicDir.
			PicDir = MainSpace.App.tilesetstash_path+"/Library/TileStash/";
			if ( !Directory.Exists(PicDir) )
				Directory.CreateDirectory(PicDir);
			Console.WriteLine("TileContainer set to: {0}",PicDir);
			TileSets = new List<tile_set> (10);
			var ts1 = new tile_set ();
			ts1.id = 1;
			TileSets.Add(ts1);

			TileRecords = new Dictionary<string, List<log_record>> ();
			TileRecordLock = "dummy";
		}

		public static UIImage GetTestImage (int level,int x,int y,bool test,string reason)
		{
			// Colours repeat every three levels; the array has 21 entries, so level must be 0 to
			// 20.
			UIColor[] c = { UIColor.FromRGBA (1, 0.5f, 0.5f, 1), UIColor.FromRGBA (0.5f, 1, 0.5f, 1), UIColor.FromRGBA (0.5f, 0.5f, 1, 1),
				UIColor.FromRGBA (1, 0.5f, 0.5f, 1), UIColor.FromRGBA (0.5f, 1, 0.5f, 1), UIColor.FromRGBA (0.5f, 0.5f, 1, 1),
				UIColor.FromRGBA (1, 0.5f, 0.5f, 1), UIColor.FromRGBA (0.5f, 1, 0.5f, 1), UIColor.FromRGBA (0.5f, 0.5f, 1, 1),
				UIColor.FromRGBA (1, 0.5f, 0.5f, 1), UIColor.FromRGBA (0.5f, 1, 0.5f, 1), UIColor.FromRGBA (0.5f, 0.5f, 1, 1),
				UIColor.FromRGBA (1, 0.5f, 0.5f, 1), UIColor.FromRGBA (0.5f, 1, 0.5f, 1), UIColor.FromRGBA (0.5f, 0.5f, 1, 1),
				UIColor.FromRGBA (1, 0.5f, 0.5f, 1), UIColor.FromRGBA (0.5f, 1, 0.5f, 1), UIColor.FromRGBA (0.5f, 0.5f, 1, 1),
				UIColor.FromRGBA (1, 0.5f, 0.5f, 1), UIColor.FromRGBA (0.5f, 1, 0.5f, 1), UIColor.FromRGBA (0.5f, 0.5f, 1, 1) 
			};
			UIImage ret = null;
			int sz = 256;
			UIGraphics.BeginImageContextWithOptions (new CGSize ((float)sz, (float)sz), false, 0);
			UIColor.Black.SetFill ();
			UIGraphics.RectFill (new CGRect (0, 0, sz, sz));
			c[level].SetFill ();
			UIGraphics.RectFill (new CGRect (3, 3, sz - 6, sz - 6));
			UIColor.White.SetFill ();
			using (CGContext g = UIGraphics.GetCurrentContext()) 
			{
				// Flips to a bottom-up y axis so text draws upright and larger y values sit nearer
				// the top of the tile.
				g.TranslateCTM (0, sz); g.ScaleCTM (1, -1);
				int lettersize = 14;
				g.SelectFont ("Helvetica-Bold", lettersize, CGTextEncoding.MacRoman);
				g.SetTextDrawingMode (CGTextDrawingMode.Fill);
				g.ShowTextAtPoint (20, 230, reason);
				g.ShowTextAtPoint (20, 200, "Level "+ (string)level.ToString());
				g.ShowTextAtPoint (20, 180, "Coord: "+x.ToString()+", "+y.ToString());
			}
			ret = UIGraphics.GetImageFromCurrentImageContext ();
			UIGraphics.EndImageContext ();
			return ret;
		}
		public static UIImage OverlayFailureInfo (UIImage orig_image, int level,int x,int y,bool test,string reason, string url,string extra)
		{
			UIImage ret = null;
			int sz = 256;
			// Draws a dark frame and a light inner border, then the original image or, when it is
			// null, a grey band, with the failure reason, level, coordinates, URL and extra text
			// on top.
			UIGraphics.BeginImageContextWithOptions (new CGSize ((float)sz, (float)sz), false, 0);
			UIColor.FromRGBA (0f, 0f, 0f, 0.9f).SetFill ();
			UIGraphics.RectFill (new CGRect (0, 0, sz, sz));
			UIColor.FromRGBA (1f, 1f, 1f, 0.9f).SetFill ();
			UIGraphics.RectFill (new CGRect (2, 2, sz - 4, sz - 4));
			UIColor.FromRGBA (0f, 0f, 0f, 0f).SetFill();
			UIGraphics.RectFill (new CGRect (4, 4, sz - 8, sz - 8));
			if (orig_image != null) {
				using (CGContext g = UIGraphics.GetCurrentContext()) 
				{
					g.DrawImage (new CGRect (0, 0, sz-1, sz-1), orig_image.CGImage);
				}
			} else {
				UIColor.FromRGBA (0.5f, 0.5f, 0.5f, 0.5f).SetFill ();
				UIGraphics.RectFill (new CGRect (4, 4, sz-8, 100));
			}
			UIColor.FromRGBA (1f, 1f, 1f, 0.6f).SetFill();
			using (CGContext g = UIGraphics.GetCurrentContext()) 
			{
				g.TranslateCTM (0, sz); g.ScaleCTM (1, -1);
				int lettersize = 14;
				g.SelectFont ("Helvetica-Bold", lettersize, CGTextEncoding.MacRoman);
				g.SetTextDrawingMode (CGTextDrawingMode.Fill);
				// After the flip, sz - 20 places the reason near the top edge; the 8-point URL and
				// extra lines sit just below it.
				g.ShowTextAtPoint (20, sz - 20, reason);
				g.ShowTextAtPoint (20, 200, "Level "+ (string)level.ToString());
				g.ShowTextAtPoint (20, 180, "Coord: "+x.ToString()+", "+y.ToString());
				lettersize = 8;
				g.SelectFont ("Helvetica", lettersize, CGTextEncoding.MacRoman);
				g.ShowTextAtPoint (20, sz-30, url);
				g.ShowTextAtPoint (20, sz-40, extra);

			}
			ret = UIGraphics.GetImageFromCurrentImageContext ();
			UIGraphics.EndImageContext ();
			return ret;
		}
		/// <summary>
		/// Draws the fill image, faint one-pixel edge lines and the large "x" + upscaled factor, so
		/// the user can see how much a cached ancestor tile was enlarged.
		/// </summary>
		public static UIImage OverlayUncachedInfo (UIImage orig_image,string reason,int upscaled)
		{
			UIImage ret = null;
			int sz = 256;
			UIGraphics.BeginImageContextWithOptions (new CGSize ((float)sz, (float)sz), false, 0);
			if (orig_image != null) {
				using (CGContext g = UIGraphics.GetCurrentContext()) 
				{
					g.DrawImage (new CGRect (0, 0, sz, sz), orig_image.CGImage);
				}
			}
			// outline
			UIColor.FromRGBA (1f, 1f, 1f, 0.1f).SetFill();
			UIGraphics.RectFillUsingBlendMode (new CGRect (0, 0, sz, 1), CGBlendMode.Normal);
			UIGraphics.RectFillUsingBlendMode (new CGRect (0, sz-1, sz, 1), CGBlendMode.Normal);
			UIGraphics.RectFillUsingBlendMode (new CGRect (0, 0, 1, sz), CGBlendMode.Normal);
			UIGraphics.RectFillUsingBlendMode (new CGRect (sz-1, 0, 1, sz), CGBlendMode.Normal);

			UIColor.FromRGBA (1f, 1f, 1f, 0.2f).SetFill();
			using (CGContext g = UIGraphics.GetCurrentContext()) 
			{
				g.TranslateCTM (0, sz); g.ScaleCTM (1, -1);
				int lettersize = 14;
				g.SelectFont ("Helvetica-Bold", lettersize, CGTextEncoding.MacRoman);
				g.SetTextDrawingMode (CGTextDrawingMode.Fill);
				g.ShowTextAtPoint (80, sz - 20, reason);
				lettersize = 32;
				g.SelectFont ("Helvetica", lettersize, CGTextEncoding.MacRoman);
				g.ShowTextAtPoint (100, 125, "x"+upscaled.ToString());

			}
			ret = UIGraphics.GetImageFromCurrentImageContext ();
			UIGraphics.EndImageContext ();
			return ret;
		}
		public static UIImage OverlaySuccessInfo (UIImage orig_image, int level,int x,int y)
		{
			UIImage ret = null;
			int sz = 256;
			UIGraphics.BeginImageContextWithOptions (new CGSize ((float)sz, (float)sz), false, 0);
			// The tile is framed on black and shrunk by one pixel when either the tilespec flag is
			// set or the tile is at level 8, where the stored container size can be printed.
			bool do_extra_info = SceneController.show_tilespec;
			bool do_size_info = level == 8;
			if(do_extra_info || do_size_info) {
				UIColor.Black.SetFill ();
				UIGraphics.RectFill (new CGRect (0, 0, sz, sz));
				UIColor.White.SetFill();
			}
			using (CGContext g = UIGraphics.GetCurrentContext()) 
			{
				g.TranslateCTM (0, sz); g.ScaleCTM (1, -1);
				if(orig_image!=null) {
					if(do_extra_info || do_size_info)
						g.DrawImage (new CGRect (0, 0, sz-1, sz-1), orig_image.CGImage);
					else
						g.DrawImage (new CGRect (0, 0, sz, sz), orig_image.CGImage);
				}
				if(do_extra_info) {
					int lettersize = 14;
					g.SelectFont ("Helvetica-Bold", lettersize, CGTextEncoding.MacRoman);
					g.SetTextDrawingMode (CGTextDrawingMode.Fill);
					g.ShowTextAtPoint (20, 200, "Level "+ (string)level.ToString());
					g.ShowTextAtPoint (20, 180, "Coord: "+x.ToString()+", "+y.ToString());
				}
				if(do_size_info) {
					ulong sz2 = 0;
					if(level==8) {
						// At level 8 the tile's own container is the chunk, so its size.dat total
						// is read directly.
						var relpath = container_relpath(current_tileset,(uint)level,(uint)x,(uint)y);
						var indexfl = container_index_filename(relpath);
						var ii = get_index_size(indexfl);
						sz2 += ii.bytes;
					}
					else if(level==7) {
						// Sums the size.dat totals of the four level-8 children, x in 2x..2x+1 and
						// y in 2y..2y+1.
						for(int ny=2*y;ny<=2*y+1;ny++) {
							for(int nx=2*x;nx<=2*x+1;nx++) {
								var relpath = container_relpath(current_tileset,(uint)(level+1),(uint)nx,(uint)ny);
								var indexfl = container_index_filename(relpath);
								var ii = get_index_size(indexfl);
								sz2 += ii.bytes;
							}
						}
					}
					// Only totals above 100000 bytes are printed, so small chunks keep a clean
					// tile.
					if(sz2>100000) {
						int lettersize = 14;
						g.SelectFont ("Helvetica-Bold", lettersize, CGTextEncoding.MacRoman);
						g.SetTextDrawingMode (CGTextDrawingMode.Fill);
						g.ShowTextAtPoint (20, 20, String.Format("{0}",clib.format_mb(sz2)));
					}
				}
			}
			ret = UIGraphics.GetImageFromCurrentImageContext ();
			UIGraphics.EndImageContext ();
			return ret;
		}
		public static UIImage TestOverlayBig (UIImage orig_image, int level,int x,int y,int sz)
		{
			UIImage ret = null;
			UIGraphics.BeginImageContextWithOptions (new CGSize ((float)sz, (float)sz), false, 0);
			UIColor.Red.SetFill ();
			UIGraphics.RectFill (new CGRect (0, 0, sz, sz));
			using (CGContext g = UIGraphics.GetCurrentContext()) 
			{
				g.TranslateCTM (0, sz); g.ScaleCTM (1, -1);
				if(orig_image!=null)
					g.DrawImage (new CGRect (3, 3, sz-6, sz-6), orig_image.CGImage);
				int lettersize = 14;
				g.SelectFont ("Helvetica-Bold", lettersize, CGTextEncoding.MacRoman);
				g.SetTextDrawingMode (CGTextDrawingMode.Fill);
				g.ShowTextAtPoint (20, 200, "Level "+ level.ToString());
				g.ShowTextAtPoint (20, 180, "Coord: "+x.ToString()+", "+y.ToString());
			}
			ret = UIGraphics.GetImageFromCurrentImageContext ();
			UIGraphics.EndImageContext ();
			return ret;
		}

		/// <summary>
		/// Tiles at level 5 or deeper are reduced to their level-5 ancestor by halving x and y;
		/// e.g. level 7 x=124 y=80 becomes level 5 x=31 y=20, which nz_topo_l5 accepts. Shallower
		/// tiles go to tile_in_region.
		/// </summary>
		static bool nz_topo_tree(int level, int x, int y, LLRegion tile_region)
		{
			if (level >= 5) 
			{
				while (level > 5) {
					level -= 1;
					x /= 2; y /= 2;
				}
				return nz_topo_l5 (level, x, y);
			}
			else {
				return tile_in_region (level, x, y, tile_region);
			}
		}
		/// <summary>
		/// Same reduction as nz_topo_tree, but tiles shallower than level 5 are rejected.
		/// </summary>
		static bool nz_topo_region(int level, int x, int y)
		{
			if (level >= 5) {
				while (level > 5) {
					level -= 1;
					x /= 2; y /= 2;
				}
				return nz_topo_l5 (level, x, y);
			}
			else {
				return false;
			}
		}
		/// <summary>
		/// Accepts four level-5 tiles: (31,19), (30,20), (31,20) and (0,20).
		/// </summary>
		static bool nz_topo_l5(int level, int x, int y)
		{
			if (y == 19 && x == 31) return true;
			if (y == 20 && (x == 30 || x == 31 || x == 0)) return true;
			return false;
		}
		static bool tile_in_region (int level, int x, int y, LLRegion tile_region)
		{
			bool ret = true;
			return ret;
		}

		public struct chunk_spec
		{
			public bool basis;
			public uint x;
			public uint y;
			public uint level;
		};
		static chunk_spec get_chunk_spec (uint level, uint x, uint y)
		{
			chunk_spec ret;
			ret.basis = false;
			ret.level = level;
			ret.x = x;
			ret.y = y;
			return ret;
		}
		/// <summary>
		/// Walks up to the level-8 ancestor by halving x and y; e.g. level 10 x=1000 y=600 gives
		/// level 8 x=250 y=150. basis is true only when the result is at level 8, so inputs below
		/// level 8 keep their level and coordinates.
		/// </summary>
		static chunk_spec find_base_chunk (chunk_spec Chunk)
		{
			Chunk.basis = false;
			while (Chunk.level > 8) {
				Chunk.level -= 1;
				Chunk.x >>= 1; Chunk.y >>= 1;
			}
			if (Chunk.level == 8) {
				Chunk.basis = true;
			}
			else {
				Console.WriteLine("a");
			}
			return Chunk;
		}

		static tile_spec format_tile_spec(int source,int level,int x,int y)
		{
			var ret = format_tile_spec((uint)source,(uint)level,(uint)x,(uint)y);
			return ret;
		}

		/// <summary>
		/// Builds the URL for one of the numbered sources; any number outside 1 to 6 falls back to
		/// the source 1 form. Only sources 1 and the fallback carry the version in the URL, and
		/// only source 1 copies it into ret.version. The cache path is filled in last, so callers
		/// always get url, uri and file together.
		/// </summary>
		static tile_spec format_tile_spec(uint source,uint level,uint x,uint y)
		{
			tile_spec ret = new tile_spec();
			ret.version = 1;
			ret.source = source;
			ret.level = level;
			ret.x = x;
			ret.y = y;
			string server;
			string url;
			if (source == 1) {
				server = "khms1.google.com";
				uint ver = google_ver;
				url = string.Format ("http://{0}/kh/v={1}&src=app&x={2}&s=&y={3}&z={4}&s=",server,ver,x,y,level);
				ret.version = ver;
			} else if (source == 2) {
				server = "a.tiles.mapbox.com";
				url = string.Format ("http://{0}/v3/examples.map-zr0njcqy/{1}/{2}/{3}.png",server,level,x,y);
			} else if (source == 3) {
				server = "a.tiles.mapbox.com";
				url = string.Format ("http://{0}/v3/examples.map-zyt2v9k2/{1}/{2}/{3}.png",server,level,x,y);
			} else if (source == 4) 
			{
				// Source 4 counts y from the opposite edge, so y is flipped against the tile count
				// for the level, and the path switches at level 12.
				int ntiles = TiledEarth.level_to_tiles ((int)level);
				if (level <= 12) {
					server = "tiles-1.topomap.co.nz";
					url = string.Format ("http://{0}/tiles-topo250/{1}-{2}-{3}.png",server,level,x,ntiles-y-1);
				}
				else {
					server = "tiles-1.topomap.co.nz";
					url = string.Format ("http://{0}/tiles-topo50/{1}-{2}-{3}.png",server,level,x,ntiles-y-1);
				}
				Log.imsg ("**** level={0} url={1}", level, url);
			} else if (source == 5) 
			{
				server = "tiles.marinetraffic.com";
				url = String.Format ("http://{0}/ais/density_tiles/{1}/{2}/tile_{3}_{4}_{5}.png", server,level,x,level,x,y);
			} else if (source == 6) 
			{
				server = "db.geogarage.com:8181";
				url = string.Format("http://{0}/user/marine/api/v1/map/YOUR_GEOGARAGE_KEY/0,1,2,3,4,5,6,7,8,9,10/{1}/{2}/{3}.png",server,level,x,y);
			} else {
				server = "khms1.google.com";
				uint ver = google_ver;
				url = string.Format ("http://{0}/kh/v={1}&src=app&x={2}&s=&y={3}&z={4}&s=",server,ver,x,y,level);
			}
			ret.url = url;
			ret.uri = new Uri ( url );
			// The Uri must be set first because build_cache_filename reads it.
			ret = build_cache_filename(ret);
			return ret;
		}

		static tile_spec build_cache_filename(tile_spec TileSpec)
		{
			var url = TileSpec.uri.AbsoluteUri;
			// The file name holds source, level, x and y, so the same tile from two sources never
			// collides.
			var fn = String.Format ("tile_{0}_{1}_{2}_{3}", TileSpec.source, TileSpec.level, TileSpec.x, TileSpec.y);
			var container = container_relpath (current_tileset, TileSpec.level, TileSpec.x, TileSpec.y);
			// Levels up to 8 share a small number of subfolders, deeper levels spread over 200 so
			// a single folder does not grow too large.
			uint numbuckets = (uint)(TileSpec.level <= 8 ? 10 : 200);
			// The subfolder comes from a hash of the file name that is the same in every run, shown
			// as three digits.
			string subdir = (fn.Aggregate (0u, (h, c) => h * 31 + c) % numbuckets).ToString ("D3");
			// For example source 1, level 9, x 300, y 200 gives container
			// Tileset_001/Chunk_L8_150_100, a three-digit subfolder from 000 to 199 and file
			// tile_1_9_300_200.
			var relpath = String.Format ("{0}/{1}/{2}", container, subdir, fn);
			// container is the key later used for activity and size records.
			TileSpec.container = container;
			TileSpec.file = PicDir + relpath;
			if (SceneController.log_geo)
				Console.WriteLine ("GEOCACHE: TOUCH: {0}", TileSpec.file);

			return TileSpec;
		}

		static string format_cachefile(Uri uri)
		{
			// File URIs map to their own local path; any other URI maps to PicDir plus the MD5
			// string of the full URI.
			var fl = uri.IsFile ? uri.LocalPath : PicDir + GeoTileDownloader.md5(uri.AbsoluteUri);
			return fl;
		}

		/// <summary>
		/// Caps the zoom for sources with a limited range: source 4 at 15 and source 5 at 10;
		/// others pass through unchanged.
		/// </summary>
		public static int restrict_level(int source,int level)
		{
			if (source == 4)
				level = Math.Min (level,15);
			if (source == 5)
				level = Math.Min (level,10);
			return level;
		}

		public static bool already_local(int source,int level, int x, int y, bool test)
		{
			bool We_HaveIt = false;
			// Test mode reports every tile as present, without touching the disk.
			if (test) return true;
			var TileSpec = format_tile_spec(source,level,x,y);
			string fl = TileSpec.file;
			// A file of one byte or less counts as missing, so empty placeholder files cause a
			// refetch.
			We_HaveIt = File.Exists(fl) && clib.file_size(fl)>1;
			if (We_HaveIt) {
				if (SceneController.log_geo)
					Log.imsg ("GEOCACHE: Already local url={0} file={1}",TileSpec.url,fl);
			}
			else {
				if (SceneController.log_geo)
					Log.imsg("GEOCACHE: NOT local url={0} file={1}",TileSpec.url,fl);
			}
			return We_HaveIt;
		}

		public static UIImage GetTileImage (int source, int level, int x, int y, bool test, out bool file_was_404)
		{
			var TileSpec = format_tile_spec (source, level, x, y);

			var u = TileSpec.url;
			if (SceneController.log_tiling)
				Log.imsg ("IMG {0} BEGIN", u);
			var imagecontainer = new notify_result ();
			var n = new Notifier (imagecontainer);
			Uri uri = TileSpec.uri;
			// The first request may return a cached image at once, report a 404, or start a
			// download whose completion is reported through n.
			imagecontainer.fetching_image = GeoTileDownloader.DefaultRequestImage (TileSpec, n, out file_was_404);
			imagecontainer.fetching_404 = file_was_404;
			if (imagecontainer.fetching_image != null)
				imagecontainer.download_complete = true;
			// Up to 300 polls at 10 ms, about 3 seconds, matching the "Web Timeout 3s" label.
			int wait_ok = 300;
			bool timeout_reached = false;
			bool been_notified = false;
			bool launch_download = false;
			if (!imagecontainer.download_complete && !file_was_404) {
				launch_download = true;
			}
			// In offline mode no wait happens; launch_download stays true and the uncached fill
			// branch below is taken.
			if (launch_download && !SceneController.offline_mode) {
				while (!Volatile.Read (ref imagecontainer.download_complete)) {
					if (wait_ok-- <= 0) {
						timeout_reached = true;
						break;
					}
					Thread.Sleep (10);
				}
				if (Volatile.Read (ref imagecontainer.download_complete)) {
					been_notified = true;
					launch_download = false;
				}
			}
			// Stays null, so the failure overlays below draw their grey band instead of an image.
			UIImage orig_image = null;
			if (imagecontainer.fetching_image != null) {
				if(SceneController.log_geo)
					Log.imsg("Image ok on first call {0}",uri);
			} else if (timeout_reached) {
				if(SceneController.log_geo)
					Log.imsg("WAIT timed out {0}",uri);
				imagecontainer.fetching_image = OverlayFailureInfo (orig_image, level, x, y, false, "Web Timeout 3s", u, "");
			} else if ( launch_download && SceneController.offline_mode ) {
				int upscaled;
				// Uses a cropped, enlarged part of the nearest cached ancestor tile; fill may be
				// null if none exists.
				var fill = load_fill_image (source, level, x, y, out upscaled);
				imagecontainer.fetching_image = OverlayUncachedInfo (fill,"UNCACHED",upscaled);
			} else if (launch_download) {
				if(SceneController.log_geo)
					Log.imsg("download unavailable {0}",uri);
				imagecontainer.fetching_image = OverlayFailureInfo (orig_image, level, x, y, false, "Download Failed", u, "");
			} else if (imagecontainer.download_complete) {
				// race: our download might complete but
				// our new image not yet be loaded, so we
				// wait for it to retrieve it
				Log.imsg("WAIT downloaded? {0}",uri);
				imagecontainer.fetching_image = GeoTileDownloader.DefaultRequestImage (TileSpec, n, out file_was_404);
				imagecontainer.fetching_404 = file_was_404;
			}
			// A 404 from either request overrides whatever image was chosen above.
			if (file_was_404) {
				string s = "Request age=?? (retry in ??)";
				imagecontainer.fetching_image = OverlayFailureInfo (orig_image, level, x, y, test, "404 Not on Server", u, s);
				if(SceneController.log_tiling)
					Log.imsg ("IMG {0} DONE 404", u);
			}
			else if (imagecontainer.fetching_image == null || imagecontainer.fetching_image.CGImage.Height == (nint)0) {
				imagecontainer.fetching_image = GetTestImage (level, x, y, test, "Fetch Failed");
				if(SceneController.log_tiling)
					Log.imsg ("IMG {0} DONE BAD", u);
			}
			else {
				if(SceneController.log_tiling)
					Log.imsg ("IMG {0} DONE GOOD", u);
			}

			// Every path ends here, so even failure tiles pass through the level-8 size and
			// tilespec overlay.
			imagecontainer.fetching_image = OverlaySuccessInfo (imagecontainer.fetching_image, level, x, y);
			return imagecontainer.fetching_image;
		}

		/// <summary>
		/// Does not wait: the callback runs when the Notifier fires and always gets a null image
		/// plus the downloader's 404 state for the tile.
		/// </summary>
		public static void RetrieveImage(int source,int level,int x,int y,Action<UIImage,bool> cb)
		{
			var TileSpec = format_tile_spec(source,level,x,y);
			Action cb2 = () => { cb(null,GeoTileDownloader.req_was_404(TileSpec)); };
			var n = new Notifier (cb2);
			GeoTileDownloader.DefaultRetrieveImage (TileSpec, n);
		}

		/// <summary>
		/// Only changes wanted for source 4, and only ever to false; other sources keep the
		/// caller's value.
		/// </summary>
		public static void tileset_override(ref bool wanted,int level,int x,int y,LLRegion tile_region,int source)
		{
			if (source == 4) {
				if( !nz_topo_tree(level,x,y,tile_region) )
					wanted = false;
				else {
				}
			}
		}

		public static void tile_record_add(string key,string logline,UInt32 size)
		{
			// Notifier callbacks may come from download threads, so adding to the shared
			// dictionary happens under the lock.
			lock (TileRecordLock) {
				List<log_record> tile_records;
				if (TileRecords.ContainsKey (key))
					tile_records = TileRecords [key];
				else {
					tile_records = new List<log_record> ();
					TileRecords.Add (key, tile_records);
				}

				var tr = new log_record ();
				tr.key = key;
				tr.size = size;
				tr.logline = logline;
				tile_records.Add (tr);
			}
		}

		public static void tile_record_flush()
		{
			// the lock only covers TileRecord operations, not accesses to the Containers we're working in
			Dictionary<string,List<log_record>> trs = null;
			// Swaps in a fresh dictionary under the lock, so new records made during the slow file
			// writes go to the next flush and none are lost.
			lock(TileRecordLock) {
				if(TileRecords.Keys.Count>0) {
					trs = TileRecords;
					TileRecords = new Dictionary<string, List<log_record>>();
				}
			}

			if(trs==null)
				return;

			foreach(var key in trs.Keys) {
				var outlines = new List<string>();
				uint countlines = 0;
				uint byteslines = 0;
				var recs = trs[key];
				foreach(var rec in recs) {
					outlines.Add(rec.logline);
					countlines++;
					byteslines += rec.size;
				}
				// Containers whose records add up to zero bytes are not written.
				if(byteslines>0) {
					try {
						// Appends the log lines, then adds the count and bytes to the container's
						// size.dat and to the tileset-wide size.dat one folder up. A failure is
						// logged and the next container still runs.
						File.AppendAllLines(container_activity_filename(key),outlines);
						update_index(container_index_filename(key),countlines,byteslines);
						update_index(global_index_filename(key),countlines,byteslines);
					}
					catch(Exception ex) {
						Console.WriteLine("Exception updating cache index {0} {1}",key,ex.ToString());
					}
				}
			}
		}

		/// <summary>
		/// Levels below 8 share one container; deeper tiles go to the container of their level-8
		/// ancestor, e.g. Tileset_001/Chunk_L8_250_150.
		/// </summary>
		public static string container_relpath(uint tileset,uint level,uint x,uint y)
		{
			var ret = "undefined";
			var tileset_str = tileset.ToString ("D3");
			if (level < 8) {
				ret = String.Format ("Tileset_{0}/Chunk_L1_1_1", tileset_str);
			} 
			else {
				var Chunk = get_chunk_spec (level, x, y);
				Chunk = find_base_chunk (Chunk);
				ret = String.Format ("Tileset_{0}/Chunk_L8_{1}_{2}",tileset_str,Chunk.x,Chunk.y);
			}
			return ret;
		}

		public static string container_activity_filename(string container)
		{
			var ret = PicDir + container + "/activity.log";
			return ret;
		}
		public static string container_index_filename(string container)
		{
			var ret = PicDir + container + "/size.dat";
			return ret;
		}
		public static string global_index_filename(string container)
		{
			// The parent of a chunk folder is the tileset folder, so for
			// Tileset_001/Chunk_L8_150_100 this is Tileset_001/size.dat.
			var ret = PicDir + container + "/../size.dat";
			return ret;
		}

		/// <summary>
		/// Read, add, rewrite as "time|files|bytes"; a missing or unreadable file starts from zero.
		/// Two callers updating the same file at once can overwrite each other's totals.
		/// </summary>
		public static void update_index(string filename,uint count,uint bytes)
		{
			var ii = get_index_size(filename);
			ii.bytes += bytes;
			ii.files += count;
			File.WriteAllText(filename,String.Format("{0}|{1}|{2}",clib.time(),ii.files,ii.bytes));
		}

		public struct index_size
		{
			public UInt64 bytes;
			public UInt64 files;
		};
		struct tile_set
		{
			public uint id;
			public uint version;
			public string description;
		};
		public static index_size get_global_index_size(uint tileset)
		{
			// Level 0 maps to the shared low-level chunk, whose parent is the tileset folder,
			// giving the same size.dat that global_index_filename reaches from any chunk.
			string relpath = container_relpath(tileset,0,0,0);
			var sz = get_index_size(global_index_filename(relpath));
			return sz;
		}
		public static index_size get_L8_index_size(uint tileset,uint level,uint x,uint y)
		{
			var relpath = container_relpath(tileset,level,x,y);
			var ii = get_index_size(container_index_filename(relpath));
			return ii;
		}

		/// <summary>
		/// Reads fields 1 and 2 of "time|files|bytes"; a missing file, too few fields or any parse
		/// error yields zero for both.
		/// </summary>
		public static index_size get_index_size(string filename)
		{
			index_size ret = new index_size() { bytes = 0,files = 0 };
			try {
				var txt = File.ReadAllText(filename);
				var split = txt.Split("|".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
				ret.files = (UInt64)clib.atol(split[1]);
				ret.bytes = (UInt64)clib.atol(split[2]);
			}
			catch(Exception) {}
			return ret;
		}

		/// <summary>
		/// Walks up one level at a time until a cached ancestor is found, halving the crop size and
		/// doubling the divisor at each step. For level 10 x=5 y=3, the level 9 ancestor is x=2 y=1
		/// with divisor 2, so a 128-pixel square at offset (128,128) is cut and scaled back to 256.
		/// upscaled returns the divisor, or 0 with a null result if no ancestor down to level 0 is
		/// cached.
		/// </summary>
		public static UIImage load_fill_image(int source,int level,int x,int y,out int upscaled)
		{
			int try_level = level;
			int try_x = x;
			int try_y = y;
			int sz = 256;
			int divisor = 1;
			upscaled = 0;
			while(try_level>0) {
				try_level--;
				try_x /= 2;
				try_y /= 2;
				sz /= 2;
				divisor *= 2;
				if(already_local(source,try_level,try_x,try_y,false)) {
					var TileSpec = format_tile_spec(source,try_level,try_x,try_y);
					var image_fill = UIImage.FromFile(TileSpec.file);
					// The offset is the tile's position inside its ancestor, as a fraction of the
					// divisor times 256 pixels.
					int xoff = (int) ( (x - (try_x*divisor)) / (float)divisor * 256);
					int yoff = (int) ( (y - (try_y*divisor)) / (float)divisor * 256);
					var fill = image_fill.CGImage.WithImageInRect(new CGRect(xoff,yoff,sz,sz));

					int retsz = 256;
					UIGraphics.BeginImageContextWithOptions (new CGSize ((float)retsz, (float)retsz), false, 0);
					using (CGContext g = UIGraphics.GetCurrentContext()) 
					{
						g.DrawImage (new CGRect (0, 0, retsz, retsz), fill);
					}
					var ret = UIGraphics.GetImageFromCurrentImageContext ();
					UIGraphics.EndImageContext ();
					upscaled = divisor;
					return ret;
				}
			}
			return null;
		}
	}
}
