/*
 * Builds the process-wide table of named animatable properties that the animation code looks up by
 * string. Each add_props_ method appends POPStaticAnimatablePropertyState entries to the shared
 * static list _staticStates. An entry pairs a name with a read block, which copies the target's
 * current value into a float array, and a write block, which applies such an array back to the
 * target. The world, layer/view and GL mesh groups are registered by separate calls, and a name
 * can be found only after the call that registers it has run. Most blocks first cast their target
 * through asWorldAni, asLayer, asView or asMesh, which throw when the object is of another type.
 */
using System;



using CoreGraphics;
using CoreAnimation;
using UIKit;
using OpenTK;
using System.Collections.Generic;

namespace LordaRel.IOSLib
{
	public class AV {

		/// <summary>
		/// These strings are the lookup keys compared with == in staticIndexWithName; only the
		/// names registered by the add_props_ methods below resolve to a property.
		/// </summary>
		public const string kPOPTimeout = "Timeout";
		public const string kPOPWorldSpin = "worldSpin";
		public const string kPOPWorldTilt = "worldTilt";
		public const string kPOPWorldZoom = "worldZoom";
		public const string kPOPCallback = "callback";
		public const string kPOPThingMove = "thingMove";
			
		public const string kPOPLayerBackgroundColor = "backgroundColor";
		public const string kPOPLayerSize = "size";
		public const string kPOPLayerOpacity = "opacity";
		public const string kPOPLayerRotation = "rotation";
		public const string kPOPLayerBounds = "bounds";
		public const string kPOPLayerPosition = "position";
		public const string kPOPLayerPositionX = "positionX";
		public const string kPOPLayerPositionY= "positionY";
		public const string kPOPLayerRotationX = "rotationX";
		public const string kPOPLayerRotationY = "rotationY";
		public const string kPOPLayerScaleX = "scaleX";
		public const string kPOPLayerScaleXY = "scaleXY";
		public const string kPOPLayerScaleY = "scaleY";
		public const string kPOPLayerSubscaleXY = "subscaleXY";
		public const string kPOPLayerSubtranslationX = "subtranslationX";
		public const string kPOPLayerSubtranslationXY = "subtranslationXY";
		public const string kPOPLayerSubtranslationY = "subtranslationY";
		public const string kPOPLayerSubtranslationZ = "subtranslationZ";
		public const string kPOPLayerTranslationX = "translationX";
		public const string kPOPLayerTranslationXY = "translationXY";
		public const string kPOPLayerTranslationY = "translationY";
		public const string kPOPLayerTranslationZ = "translationZ";
		public const string kPOPLayerZPosition = "zPosition";

		public const string kPOPViewAlpha = "view.alpha";
		public const string kPOPViewBackgroundColor = "view.backgroundColor";
		/// <summary>
		/// Same string as kPOPLayerBounds; lookup matches on the string alone, so both resolve to
		/// whichever entry named "bounds" was registered first, if any.
		/// </summary>
		public const string kPOPViewBounds = "bounds";
		public const string kPOPViewCenter = "view.center";
		public const string kPOPViewFrame = "view.frame";
		public const string kPOPViewScaleX = "view.scaleX";
		public const string kPOPViewScaleXY = "view.scaleXY";
		public const string kPOPViewScaleY = "view.scaleY";
		/// <summary>
		/// Same string as kPOPLayerSize, so looking it up yields the layer size entry from
		/// add_props_platform, whose blocks expect a CALayer.
		/// </summary>
		public const string kPOPViewSize = "size";

	

		public const string kPOPTableViewContentOffset = "tableView.contentOffset";
		public const string kPOPTableViewContentSize = "tableView.contentSize";

		public const string kPOPMeshAlpha = "meshAlpha";
		public const string kPOPMeshScaleXY  = "meshScale";
		public const string kPOPMeshRotation = "meshRotation";
		public const string kPOPMeshFrame = "meshFrame";
		public const string kPOPMeshPosition = "meshPosition";



		public AV () {
		}



		public static float kPOPAnimationDurationDefault = 0.4f;

		/// <summary>
		/// Shared registry. An entry's position is the index staticIndexWithName returns, and
		/// entries are only appended. If a name is added twice, the earlier entry keeps winning
		/// lookups.
		/// </summary>
		public static List<POPStaticAnimatablePropertyState> _staticStates = new List<POPStaticAnimatablePropertyState>();
			
		/// <summary>
		/// Registers world camera values held on a WorldAni, plus two entries that ignore their
		/// target object.
		/// </summary>
		public static void add_props_global()
		{
		
			_staticStates.Add(new POPStaticAnimatablePropertyState (
				kPOPWorldSpin,
				(object o, float[] values) => {
					// The read block fills slot 0 of the caller's array with the current rotation,
					// and the write block takes slot 0 back as the new rotation; tilt and zoom
					// follow the same pattern.
					POPConvert.values_from_float(ref values, asWorldAni(o).rotation);
				},	
				(object o, float[] values) => {
					asWorldAni(o).rotation = POPConvert.values_to_float(values);
				},
				0.0001f));

			_staticStates.Add(new POPStaticAnimatablePropertyState (
				kPOPWorldTilt,
				(object o, float[] values) => {
					POPConvert.values_from_float(ref values, asWorldAni(o).tilt);
				},	
				(object o, float[] values) => {
					asWorldAni(o).tilt = POPConvert.values_to_float(values);
				},
				0.0001f));

			_staticStates.Add(new POPStaticAnimatablePropertyState (
				kPOPWorldZoom,
				(object o, float[] values) => {
					POPConvert.values_from_float(ref values, asWorldAni(o).zoom);
				},	
				(object o, float[] values) => {
					asWorldAni(o).zoom = POPConvert.values_to_float(values);
				},
				0.0001f));


			// Both blocks are empty, so animating this name touches no object and only lets its
			// duration pass.
			_staticStates.Add(new POPStaticAnimatablePropertyState (
				kPOPTimeout,
				(object o, float[] values) => {
				},	
				(object o, float[] values) => {
				},
				1f));


		_staticStates.Add(new POPStaticAnimatablePropertyState (
			kPOPThingMove,
			(object o, float[] values) => {
				// Reads the scene offset from MainSpace.SceneView rather than from the target, so
				// the object passed in is ignored.
				values[0] = MainSpace.SceneView.dx;
				values[1] = MainSpace.SceneView.dy;
			},
			(object o, float[] values) => {
				// The cast truncates toward zero: 3.7 and -2.2 are applied as 3 and -2, so
				// fractional steps between frames are dropped.
				MainSpace.SceneView.setDxDy((int)values[0], (int)values[1], false);
			},
			1f));
		}

		static WorldAni asWorldAni(object obj)
		{
		
			// Any argument that is not a WorldAni, null included, fails the as cast and raises the
			// exception, so a world property used on a wrong target fails on its first read or
			// write.
			var t = obj as WorldAni;
			if (t == null) {
				throw new System.Exception ("Invalid property");
			}
			WorldAni wa = t;
			return wa;
		}



		public static void add_props_platform ()
		{
			pop_animatable_read_block rBlock = (object obj, float[] value) => {
				OBLADOR.Log.imsg("READ");
				value[0] = 42;
				value[1] = 43;
			};
				
			pop_animatable_write_block wBlock = (object obj, float[]  value) => {
				OBLADOR.Log.imsg("WRITE {0},{1}",  value[0],  value[1]);
			};

		// Add stores the delegates current at this moment, so reassigning rBlock and wBlock for
		// the later entries leaves earlier registrations unchanged.
		_staticStates.Add (new POPStaticAnimatablePropertyState (kPOPLayerBackgroundColor, rBlock, wBlock, 0.01f));

		// kPOPLayerSize size
		rBlock = (object obj, float[] vals) => { 
			POPConvert.values_from_size(ref vals, asLayer(obj).Bounds.Size);
		};
		wBlock = (object obj, float[] vals) => { 
			CALayer layer = asLayer(obj);
			CGSize size = POPConvert.values_to_size(vals);
			// A negative component aborts the whole write, so a value such as (-3, 20) leaves the
			// bounds untouched instead of applying either dimension.
			if (size.Width < 0 || size.Height < 0) {
				return;
			}
			// Only the size is replaced; the bounds origin is copied from the layer and kept.
			CGRect bounds = layer.Bounds;
			bounds.Size = size;
			layer.Bounds = bounds;
		};
		_staticStates.Add(new POPStaticAnimatablePropertyState(kPOPLayerSize, rBlock, wBlock, 1f));

		// kPOPLayerScaleXY scaleXY
		rBlock = (object obj, float[] vals) => { 
			// Scale is carried as a two-slot point through the POPMatrix helpers.
			POPConvert.values_from_point(ref vals, POPMatrix.POPLayerGetScaleXY(asLayer(obj)));
		};
		wBlock = (object obj, float[] vals) => { 
			POPMatrix.POPLayerSetScaleXY(asLayer(obj), POPConvert.values_to_point(vals));
		};
		_staticStates.Add(new POPStaticAnimatablePropertyState(kPOPLayerScaleXY, rBlock, wBlock, 0.005f));

		// kPOPLayerRotation rotation
		rBlock = (object obj, float[] vals) => { 
			vals[0] = POPMatrix.POPLayerGetRotation(asLayer(obj));
		};
		wBlock = (object obj, float[] vals) => { 
			POPMatrix.POPLayerSetRotation(asLayer(obj), vals[0]);
		};
		_staticStates.Add(new POPStaticAnimatablePropertyState(kPOPLayerRotation, rBlock, wBlock, 0.01f));

		// kPOPLayerOpacity opacity
		rBlock = (object obj, float[] vals) => { 
			vals[0] = asLayer(obj).Opacity;
		};
		wBlock = (object obj, float[] vals) => { 
			asLayer(obj).Opacity = vals[0];
		};
		_staticStates.Add(new POPStaticAnimatablePropertyState(kPOPLayerOpacity, rBlock, wBlock, 0.01f));

		// kPOPViewFrame view.frame
		rBlock = (object obj, float[] vals) => { 
			// The frame travels as four slots, x, y, width and height, in the order POPConvert
			// uses.
			POPConvert.values_from_rect(ref vals, asView(obj).Frame);
		};
		wBlock = (object obj, float[] vals) => { 
			asView(obj).Frame = POPConvert.values_to_rect(vals);
		};
		_staticStates.Add(new POPStaticAnimatablePropertyState(kPOPViewFrame, rBlock, wBlock, 1f));

		}

		static UIView asView(object obj)
		{


			UIView v = obj as UIView;
			if (v == null) {
				throw new Exception ("Invalid property");
			}
			return v;
		}

		static CALayer asLayer(object obj)
		{
			// As in asView and asWorldAni, a failed cast, null included, throws instead of
			// returning null, so a block that casts stops at the throw on a wrong target.
			CALayer v = obj as CALayer;
			if (v == null) {
				throw new Exception ("Invalid property");
			}
			return v;
		}


		/// <summary>
		/// Registers properties on GLMesh objects. Frame and position go through the mesh's
		/// layer_Frame and layer_Position members, while scale and rotation go through POPMatrix.
		/// </summary>
		public static void add_props_gl ()
		{
			//kPOPMeshAlpha, meshAlpha

			_staticStates.Add(new POPStaticAnimatablePropertyState (kPOPMeshAlpha,

				(object o, float[] values) => {
					// Alpha is a one-slot value with a 0.01 threshold, matching the layer opacity
					// entry.
					values[0] = asMesh(o).Alpha;
				},	
				(object o, float[] values) => {
					asMesh(o).Alpha = values[0];

				}
				, 0.01f));


			//kPOPMeshScaleXY, meshScale

			_staticStates.Add(new POPStaticAnimatablePropertyState (kPOPMeshScaleXY,

				   (object o, float[] values) => {

						POPConvert.values_from_point(ref values, POPMatrix.POPMeshGetScaleXY(asMesh(o)));

				},	
				(object o, float[] values) => {
					POPMatrix.POPMeshSetScaleXY(asMesh(o), POPConvert.values_to_point(values));

				}, 0.005f));

			//kPOPMeshRotation, meshRotation

			_staticStates.Add(new POPStaticAnimatablePropertyState (kPOPMeshRotation,

				(object o, float[] values) => {
					values[0] = POPMatrix.POPMeshGetRotation(asMesh(o));		

				},	
				(object o, float[] values) => {
					POPMatrix.POPMeshSetRotation(asMesh(o), values[0]);

				}, 0.01f));
			
			//kPOPMeshFrame, meshFrame
	
			_staticStates.Add(new POPStaticAnimatablePropertyState (kPOPMeshFrame,
				(object o, float[] values) => {
					POPConvert.values_from_rect(ref values, asMesh(o).layer_Frame);
				},	
				(object o, float[] values) => {
					asMesh(o).layer_Frame = POPConvert.values_to_rect(values);

				}, 1f));

			//kPOPMeshPosition, meshPosition

			_staticStates.Add(new POPStaticAnimatablePropertyState (kPOPMeshPosition,
				(object o, float[] values) => {
					POPConvert.values_from_point(ref values, asMesh(o).layer_Position);
				},	
				(object o, float[] values) => {
					asMesh(o).layer_Position = POPConvert.values_to_point(values);

				}, 1f));
		}

		static GLMesh asMesh(object obj)
		{
			GLMesh gl = obj as GLMesh;
			if (gl == null) {
				throw new System.Exception ("Invalid property");
			}
			GLMesh wa = gl;
			return wa;
		}

	}

}
