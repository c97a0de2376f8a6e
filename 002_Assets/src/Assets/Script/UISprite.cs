/*
 * Holds the stored data for one UI sprite: identifiers, timing, an audio clip id, geometry, a UV
 * rectangle, border sizes and original dimensions. Numeric values are exposed as double properties
 * but kept in float fields, so a set through a property narrows the value to float. The Get/Set
 * float methods read and write the same fields directly. GetBorders and the UV getters pack those
 * floats into border and Unity Rect/Vector2 objects for callers.
 */
using UnityEngine;

namespace Priralin
{
	public class UISprite {

		public string textureGUID; // texture GUID
		public string id;
		public string tags;
		public int durationFrames;
		public string audioClipId;
		public UISpriteGeometryData geometryData;
		public string[] additionalSprites;

		float _xOffset;
		float _yOffset;
		float _zOrder;
		/// <summary>
		/// Each double property shares its field with the matching float Get/Set pair, so a double
		/// such as 0.1 set here reads back as the nearest float, not exactly 0.1.
		/// </summary>
		public double xOffset {get{return _xOffset;}set {_xOffset = (float) value;}}
		public double yOffset {
			get { return _yOffset;}
			set { _yOffset = (float) value;}
		}
		public double zOrder {
			get {
				return _zOrder;
			}
			set {
				_zOrder = (float) value;
			}
		}
		public float GetXOffset() { return _xOffset; }
		public float GetYOffset() { return _yOffset; }
		public float GetZOrder() { return _zOrder; }
		public void SetXOffset(float f) { _xOffset = f; }
		public void SetYOffset(float f) { _yOffset = f; }
		public void SetZOrder(float f) { _zOrder = f; }

		float _minx;
		float _miny;
		float _maxx;
		float _maxy;
		public double minx {get{return _minx;}set {_minx = (float) value;}}
		public double miny {
			get { return _miny;}
			set { _miny = (float) value;}
		}
		public double maxx {
			get {
				return _maxx;
			}
			set {
				_maxx = (float) value;
			}
		}
		public double maxy {
			get {
				return _maxy;
			}
			set {
				_maxy = (float) value;
			}
		}
		float _leftBorder;
		float _topBorder;
		float _bottomBorder;
		float _rightBorder;
		public double preScale {
			get {
				return _preScale;
			}
			set {
				_preScale = (float) value;
			}
		}
		/// <summary>
		/// Starts at 1, while every other float field starts at 0.
		/// </summary>
		float _preScale = 1f;
		public double alphaTolerance {
			get {
				return _alphaTolerance;
			}
			set {
				_alphaTolerance = (float) value;
			}
		}
		float _alphaTolerance;
		public double leftBorder {get{return _leftBorder;}set {_leftBorder = (float) value;}}
		public double rightBorder {
			get { return _rightBorder;}
			set { _rightBorder = (float) value;}
		}
		public double topBorder {
			get {
				return _topBorder;
			}
			set {
				_topBorder = (float) value;
			}
		}
		public double bottomBorder {
			get {
				return _bottomBorder;
			}
			set {
				_bottomBorder = (float) value;
			}
		}
		
		public int originalWidth;
		public int originalHeight;
		public int originalTextureWidth;
		public int originalTextureHeight;

		public bool autoCrop;
		public bool relativeCentre;

		public UITextureBorders GetBorders() {
			return new UITextureBorders(_leftBorder,_rightBorder,_topBorder,_bottomBorder);
		}

		/// <summary>
		/// Builds the rect from the min corner plus the extents: minx 0.25 and maxx 0.75 give x
		/// 0.25 and width 0.5; if a max is below its min, the width or height comes out negative.
		/// </summary>
		public Rect GetUVs() {
			return new Rect(_minx,_miny,_maxx-_minx,_maxy - _miny);
		}
		public Vector2 GetMinUVs() {
			return new Vector2(_minx,_miny);
		}
		public Vector2 GetMaxUVs() {
			return new Vector2(_maxx,_maxy);
		}

		public class UITextureBorders {
			public float top;
			public float bottom;
			public float left;
			public float right;

			/// <summary>
			/// Takes its arguments as left, right, top, bottom, the order GetBorders passes them,
			/// which differs from the order the fields are declared in.
			/// </summary>
			public UITextureBorders(float left,float right,float top,float bottom) {
				this.left = left;
				this.right = right;
				this.top = top;
				this.bottom = bottom;
			}
		}

		
	}


}
