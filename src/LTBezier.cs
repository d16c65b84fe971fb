/*
 * Samples a cubic Bezier into a table of cumulative chord lengths, so point takes a fraction of
 * the curve's length rather than a raw parameter and equal steps of t cover roughly equal
 * distances.
 */
using UnityEngine;

public class LTBezier
{
	public float length;

	private Vector3 a;

	private Vector3 aa;

	private Vector3 bb;

	private Vector3 cc;

	private float len;

	private float[] arcLengths;

	public LTBezier(Vector3 a, Vector3 b, Vector3 c, Vector3 d, float precision)
	{
		this.a = a;
		// Power-basis coefficients of the cubic, so bezierPoint evaluates aa t³ + bb t² + cc t + a
		// by Horner's rule.
		aa = -a + 3f * (b - c) + d;
		bb = 3f * (a + c) - 6f * b;
		cc = 3f * (b - a);
		len = 1f / precision;
		arcLengths = new float[(int)len + 1];
		arcLengths[0] = 0f;
		Vector3 previousPoint = a;
		float totalLength = 0f;
		for (int i = 1; i <= len; i++)
		{
			Vector3 currentPoint = bezierPoint(i * precision);
			totalLength += (previousPoint - currentPoint).magnitude;
			arcLengths[i] = totalLength;
			previousPoint = currentPoint;
		}
		length = totalLength;
	}

	private float map(float u)
	{
		float targetLength = u * arcLengths[(int)len];
		int low = 0;
		int high = (int)len;
		int index = 0;
		while (low < high)
		{
			index = low + (int)((high - low) / 2f);
			if (arcLengths[index] < targetLength)
			{
				low = index + 1;
			}
			else
			{
				high = index;
			}
		}
		if (arcLengths[index] > targetLength)
		{
			index--;
		}
		if (index < 0)
		{
			index = 0;
		}
		// Interpolates between the bracketing samples; with arcLengths 0,1,3,4,6 and u 0.5, target
		// 3 leaves index 1 and t = (1 + 2/2)/4 = 0.5.
		return (index + (targetLength - arcLengths[index]) / (arcLengths[index + 1] - arcLengths[index])) / len;
	}

	private Vector3 bezierPoint(float t)
	{
		return ((aa * t + bb) * t + cc) * t + a;
	}

	public Vector3 point(float t)
	{
		return bezierPoint(map(t));
	}
}
