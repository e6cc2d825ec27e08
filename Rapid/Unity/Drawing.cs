/*
 * Draws debug line shapes through Debug.DrawLine: boxes from a centre and size, boxes from bounds,
 * circles or ellipses and flat rectangles.
 */
using UnityEngine;
using Mathr = Rapid.Mathr;

namespace Rapid.Unity
{
	public static class Drawing
	{
		public static void DebugDrawBox(Vector3 center, Vector3 size, Color color)
		{
			Vector3 extents = size * 0.5f;

			// The a corners make the face at the lower z and the b corners the face at the higher
			// z, each listed in the order lower-left, upper-left, upper-right, lower-right.
			Vector3 a1 = center - extents;
			Vector3 a2 = new Vector3(center.x - extents.x, center.y + extents.y, center.z - extents.z);
			Vector3 a3 = new Vector3(center.x + extents.x, center.y + extents.y, center.z - extents.z);
			Vector3 a4 = new Vector3(center.x + extents.x, center.y - extents.y, center.z - extents.z);

			Vector3 b1 = new Vector3(center.x - extents.x, center.y - extents.y, center.z + extents.z);
			Vector3 b2 = new Vector3(center.x - extents.x, center.y + extents.y, center.z + extents.z);
			Vector3 b3 = center + extents;
			Vector3 b4 = new Vector3(center.x + extents.x, center.y - extents.y, center.z + extents.z);

			Debug.DrawLine(a1, a2, color);
			Debug.DrawLine(a2, a3, color);
			Debug.DrawLine(a3, a4, color);
			Debug.DrawLine(a4, a1, color);

			// The four lines joining matching corners complete the 12 edges.
			Debug.DrawLine(a1, b1, color);
			Debug.DrawLine(a2, b2, color);
			Debug.DrawLine(a3, b3, color);
			Debug.DrawLine(a4, b4, color);

			Debug.DrawLine(b1, b2, color);
			Debug.DrawLine(b2, b3, color);
			Debug.DrawLine(b3, b4, color);
			Debug.DrawLine(b4, b1, color);
		}

		public static void DebugDrawBounds(Bounds bounds, Color color)
		{
			DebugDrawBox(bounds.center, bounds.size, color);
		}

		public static void DebugDrawCircle(Vector2 position, float radius, Color clr, float duration = 0.0f)
		{
			DebugDrawCircle(position, new Vector2(radius, radius), clr, duration);
		}

		public static void DebugDrawCircle(Vector2 position, Vector2 radius, Color clr, float duration = 0.0f, int segments = 12)
		{
			// Counts below 2 become 3; a count of 2 stays 2 and draws a single line out and back.
			if(segments < 2) segments = 3;
			// Example: 12 segments give a 30 degree step.
			float angleStep = (360.0f / segments) * Mathf.Deg2Rad;
			float angle = 0.0f;
			// x uses Sin and y uses Cos, so the first point is straight above the centre at angle
			// 0 and the points then move clockwise.
			Vector2 p1 = position + new Vector2(Mathr.Sin(angle) * radius.x, Mathr.Cos(angle) * radius.y);

			for(int i = 0; i < segments; ++i)
			{
				angle += angleStep;
				// After the last step the angle reaches 360 degrees, closing the shape back at its
				// start point.
				Vector2 p2 = position + new Vector2(Mathr.Sin(angle) * radius.x, Mathr.Cos(angle) * radius.y);

				Debug.DrawLine(p1, p2, clr, duration);
				p1 = p2;
			}
		}

		public static void DebugDrawBox(Vector2 min, Vector2 max, Color clr, float z)
		{
			// A duration of 0 draws the lines for a single frame.
			DebugDrawBox(min, max, clr, z, 0.0f);
		}

		public static void DebugDrawBox(Vector2 min, Vector2 max, Color clr, float z, float duration)
		{
			// Goes around the rectangle from the top-left corner through top-right, bottom-right
			// and bottom-left back to the start.
			Debug.DrawLine(new Vector3(min.x, max.y, 0), max, clr, duration);
			Debug.DrawLine(max, new Vector3(max.x, min.y, 0), clr, duration);
			Debug.DrawLine(new Vector3(max.x, min.y, 0), min, clr, duration);
			Debug.DrawLine(min, new Vector3(min.x, max.y, 0), clr, duration);
		}
	}
}
