/*
 * Holds one saved view state: a name and comment, a map location and scale, and which chart,
 * underlay and overlay layers are shown. An instance is created either decoded, from a name and
 * comment, or encoded, as a JSON string kept in json_cache; the decoded and encoded flags record
 * which form is present.
 */
using Newtonsoft.Json;


using Mylib;

namespace LordaRel.IOSLib
{
public class Activity {
	public string displayName;
	public string comment;
	public LLPointD location;
	public float scale;
	public bool showChart;
	public string chart;
    public bool showUnderlay;
    public int underlayType;
    public int underlayTileSource;
    public bool showOverlay;
    public int overlayType;
    public int overlayTileSource;

	/// <summary>
	/// These three fields are left out of JSON serialization, so the cache and its flags never end
	/// up inside the JSON they track.
	/// </summary>
	[JsonIgnore]
	public string json_cache;
	[JsonIgnore]
	public bool decoded = false;
	[JsonIgnore]
	public bool encoded = false;

	public Activity() {
	}

	public Activity(string displayName, string comment) {
		this.displayName = displayName;
		this.comment = comment;
		this.decoded = true;
		this.encoded = false;
	}

	public Activity(string json_cache) {
		this.json_cache = json_cache;
		this.decoded = false;
		this.encoded = true;
	}

	public void set_layers(bool showChart, string chart, bool showUnderlay, int underlayType, int underlayTileSource, bool showOverlay, int overlayType, int overlayTileSource) {
		this.showChart = showChart;
		// A null chart keeps the previous chart name, while every other layer setting is
		// overwritten.
		if (chart != null) {
			this.chart = chart;
		}
		this.showUnderlay = showUnderlay;
		this.underlayType = underlayType;
		this.underlayTileSource = underlayTileSource;
		this.showOverlay = showOverlay;
		this.overlayType = overlayType;
		this.overlayTileSource = overlayTileSource;
	}

	public void set_location(float scale, LLPointD location) {
		this.scale = scale;
		this.location = location;
	}
}
}
