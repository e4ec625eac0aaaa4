using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using UIKit;
using OBLADOR;
using FenneRo;

namespace LordaRel.IOSLib
{
	// Fetches map tiles over HTTP into their cache files; the asker is told when a download ends,
	// whether it brought a file, a 404 or nothing.
	public static class GeoTileDownloader
	{
		static HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds (30) };
		static HashSet<string> not_found = new HashSet<string> ();

		// The cached image at once, or null while it is fetched (not at all after a 404).
		public static UIImage DefaultRequestImage (tile_spec spec, IImageUpdated notify, out bool was404)
		{
			was404 = req_was_404 (spec);
			if (File.Exists (spec.file) && clib.file_size (spec.file) > 1)
				return UIImage.FromFile (spec.file);
			if (!was404)
				DefaultRetrieveImage (spec, notify);
			return null;
		}

		public static void DefaultRetrieveImage (tile_spec spec, IImageUpdated notify)
		{
			Task.Run (() => download (spec, notify));
		}

		public static bool req_was_404 (tile_spec spec)
		{
			lock (not_found)
				return not_found.Contains (spec.file);
		}

		public static string md5 (string s)
		{
			byte[] hash = MD5.HashData (Encoding.UTF8.GetBytes (s));
			return Convert.ToHexString (hash).ToLowerInvariant ();
		}

		// Nothing is fetched in offline mode: the tile is then filled from the cache.
		static async Task download (tile_spec spec, IImageUpdated notify)
		{
			try {
				if (!SceneController.offline_mode) {
					using (HttpResponseMessage response = await client.GetAsync (WebHosts.url (spec.url))) {
						if (response.StatusCode == HttpStatusCode.NotFound) {
							lock (not_found)
								not_found.Add (spec.file);
						} else if (response.IsSuccessStatusCode) {
							byte[] data = await response.Content.ReadAsByteArrayAsync ();
							Directory.CreateDirectory (Path.GetDirectoryName (spec.file));
							// written whole before it takes the cache name, so no reader sees half a tile
							string part = spec.file + "." + Guid.NewGuid ().ToString ("N");
							File.WriteAllBytes (part, data);
							File.Move (part, spec.file, true);
							spec.filesize = (uint)data.Length;
						} else {
							Log.imsg ("GEOTILE {0} {1}", (int)response.StatusCode, spec.url);
						}
					}
				}
			} catch (Exception e) {
				Log.imsg ("GEOTILE download failed {0} {1}", spec.url, e.Message);
			}
			notify.UpdatedImage (spec);
		}
	}
}
