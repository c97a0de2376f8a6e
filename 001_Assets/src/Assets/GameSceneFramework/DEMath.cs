using System;
using UnityEngine;

/// <summary>
/// The maths the game rules use: scalar helpers, interpolation, angles in degrees, 2D vector helpers and a
/// small quaternion for the orientation of aircraft (roll about x, pitch about y, yaw about z; z is up).
/// </summary>
public static class DEMath
{
	public const float Deg2Rad = (float)(Math.PI / 180.0);
	public const float Rad2Deg = (float)(180.0 / Math.PI);

	/// <summary>
	/// Time one simulation cycle stands for.
	/// </summary>
	public const float DeltaTime = DEConstants.cDeltaTime60Fps;

	public static int Abs(int v) { return v < 0 ? -v : v; }
	public static float Abs(float v) { return v < 0 ? -v : v; }

	public static int Min(int a, int b) { return a < b ? a : b; }
	public static float Min(float a, float b) { return a < b ? a : b; }
	public static int Max(int a, int b) { return a > b ? a : b; }
	public static float Max(float a, float b) { return a > b ? a : b; }
	public static long Max(long a, long b) { return a > b ? a : b; }
	public static TimeSpan Max(TimeSpan a, TimeSpan b) { return a > b ? a : b; }

	public static int Clamp(int v, int min, int max) { return v < min ? min : (v > max ? max : v); }
	public static float Clamp(float v, float min, float max) { return v < min ? min : (v > max ? max : v); }
	public static float Clamp01(float v) { return Clamp(v, 0f, 1f); }

	public static float Floor(float v) { return (float)Math.Floor(v); }
	public static float Round(float v) { return (float)Math.Round(v); }
	public static bool IsRound(float v) { return Math.Round(v) == v; }
	public static float Sqrt(float v) { return (float)Math.Sqrt(v); }
	public static float Sin(float radians) { return (float)Math.Sin(radians); }
	public static float Cos(float radians) { return (float)Math.Cos(radians); }
	public static float Tan(float radians) { return (float)Math.Tan(radians); }
	public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }

	// Linear interpolation from a (t=0) to b (t=1).
	public static float Interpolate(float a, float b, float t) { return a + (b - a) * t; }
	public static Vector2 Interpolate(Vector2 a, Vector2 b, float t) { return a + (b - a) * t; }
	public static Vector3 Interpolate(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }

	// Smooth interpolation: eases in and out (smoothstep of t clamped to [0,1]).
	public static float SInterpolate(float a, float b, float t) { return Interpolate(a, b, Smooth(t)); }
	public static Vector2 SInterpolate(Vector2 a, Vector2 b, float t) { return Interpolate(a, b, Smooth(t)); }
	public static Vector3 SInterpolate(Vector3 a, Vector3 b, float t) { return Interpolate(a, b, Smooth(t)); }

	private static float Smooth(float t)
	{
		t = Clamp01(t);
		return t * t * (3f - 2f * t);
	}

	// The vector in the same direction with the given length (zero stays zero).
	public static Vector2 MakeLength(Vector2 v, float length)
	{
		float m = v.magnitude;
		return m > 0f ? v * (length / m) : v;
	}

	public static Vector3 MakeLength(Vector3 v, float length)
	{
		float m = v.magnitude;
		return m > 0f ? v * (length / m) : v;
	}

	// Angle of a direction, from the x axis towards the y axis.
	public static float VectorAngle(Vector2 v) { return Atan2(v.y, v.x); }
	public static float VectorAngleDegrees(Vector2 v) { return VectorAngle(v) * Rad2Deg; }

	public static Vector2 Rotate(Vector2 v, float radians)
	{
		float c = Cos(radians), s = Sin(radians);
		return new Vector2(v.x * c - v.y * s, v.x * s + v.y * c);
	}

	public static Vector2 RotateByDegrees(Vector2 v, float degrees) { return Rotate(v, degrees * Deg2Rad); }

	// The angle in [0, 360).
	public static float AngleWrap360(float degrees)
	{
		degrees %= 360f;
		return degrees < 0f ? degrees + 360f : degrees;
	}

	// a - b, the short way round: in [-180, 180).
	public static float AngleDiffDegrees(float a, float b)
	{
		return AngleWrap360(a - b + 180f) - 180f;
	}

	// Turns current towards target by at most maxDelta degrees, the short way round.
	public static float MoveTowardsAngle(float current, float target, float maxDelta)
	{
		float diff = AngleDiffDegrees(target, current);
		if (Abs(diff) <= maxDelta)
		{
			return target;
		}
		return current + (diff > 0f ? maxDelta : -maxDelta);
	}

	// Triangle wave of period 4: 0 at x=0, 1 at x=1, 0 at x=2, -1 at x=3.
	public static float TriangleWaveP4(float x)
	{
		float p = x - 4f * Floor(x / 4f);
		if (p < 1f) return p;
		if (p < 3f) return 2f - p;
		return p - 4f;
	}

	/// <summary>
	/// Height at time t of something thrown up that bounces: the first arc lasts duration and reaches height;
	/// each next arc lasts durationFactor times and reaches heightFactor times the one before; once an arc would
	/// be lower than minHeight it stays on the ground (0).
	/// </summary>
	public static float BounceFunction(float t, float duration, float height, float durationFactor, float heightFactor, float minHeight = 0f)
	{
		if (t < 0f || duration <= 0f)
		{
			return 0f;
		}
		for (int arc = 0; arc < 64; arc++)
		{
			if (arc > 0 && (height <= minHeight || height <= 0f))
			{
				return 0f;
			}
			if (t < duration)
			{
				float x = t / duration;
				return 4f * height * x * (1f - x);
			}
			t -= duration;
			duration *= durationFactor;
			height *= heightFactor;
			if (duration <= 0f)
			{
				return 0f;
			}
		}
		return 0f;
	}

	/// <summary>
	/// Reads "x,y" (as in spreadsheet cells and sprite offsets).
	/// </summary>
	public static bool TryParse(string s, out Vector2 result)
	{
		result = Vector2.zero;
		if (s == null)
		{
			return false;
		}
		string[] parts = s.Split(',');
		float x, y;
		if (parts.Length != 2 ||
			!float.TryParse(parts[0].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x) ||
			!float.TryParse(parts[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out y))
		{
			return false;
		}
		result = new Vector2(x, y);
		return true;
	}

	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion CreateFromAxisAngle(Vector3 axis, float radians)
		{
			Vector3 n = axis.normalized;
			float s = Sin(radians * 0.5f);
			return new Quaternion(n.x * s, n.y * s, n.z * s, Cos(radians * 0.5f));
		}

		/// <summary>
		/// Orientation from degrees (roll about x, pitch about y, yaw about z): roll first, then pitch, then yaw.
		/// </summary>
		public static Quaternion Euler(Vector3 degrees)
		{
			Quaternion roll = CreateFromAxisAngle(new Vector3(1, 0, 0), degrees.x * Deg2Rad);
			Quaternion pitch = CreateFromAxisAngle(new Vector3(0, 1, 0), degrees.y * Deg2Rad);
			Quaternion yaw = CreateFromAxisAngle(new Vector3(0, 0, 1), degrees.z * Deg2Rad);
			return yaw * pitch * roll;
		}

		/// <summary>
		/// Turns this into the inverse rotation (for a unit quaternion).
		/// </summary>
		public void Conjugate()
		{
			x = -x;
			y = -y;
			z = -z;
		}

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		// Rotates v.
		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			// t = 2 * cross(q.xyz, v); v' = v + w * t + cross(q.xyz, t)
			float tx = 2f * (q.y * v.z - q.z * v.y);
			float ty = 2f * (q.z * v.x - q.x * v.z);
			float tz = 2f * (q.x * v.y - q.y * v.x);
			return new Vector3(
				v.x + q.w * tx + (q.y * tz - q.z * ty),
				v.y + q.w * ty + (q.z * tx - q.x * tz),
				v.z + q.w * tz + (q.x * ty - q.y * tx));
		}
	}
}
