using System;

// Interpolation curves.
public static class Mathfx
{
	// Springs from start to end: overshoots, swings back and settles on end at value 1.
	public static float Berp(float start, float end, float value)
	{
		double t = Math.Min(1.0, Math.Max(0.0, value));
		double k = 1.0 - (1.0 - t) * (1.0 - t) * Math.Cos(t * Math.PI * 2.5);
		return start + (end - start) * (float)k;
	}
}
