using UnityEngine;
using System.Reflection;

/// <summary>
/// Animates a public float or Rect property (or field) of an object from startValue to endValue
/// over Duration, eased by easingType. With cycle it goes back and forth until stopped.
/// </summary>
public class PropertyInterpolator : TimedInterpolator
{
	public object startValue;
	public object endValue;
	public EasingType easingType = EasingType.Cubic;
	public bool cycle = false;

	private object mTarget;
	private PropertyInfo mProperty;
	private FieldInfo mField;

	public PropertyInterpolator(float duration) : base(duration)
	{
	}

	public void SetTarget(object target, string propertyName)
	{
		mTarget = target;
		mProperty = target.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
		mField = null;
		if (mProperty == null)
		{
			mField = target.GetType().GetField(propertyName, BindingFlags.Public | BindingFlags.Instance);
		}
		if (mProperty == null && mField == null)
		{
			Debug.LogError("PropertyInterpolator: no property " + propertyName + " on " + target.GetType());
		}
	}

	/// <summary>
	/// Ends the animation now, at its end value.
	/// </summary>
	public void Stop()
	{
		Cancel();
		SetValue(endValue);
	}

	protected override void Update(float currentTime)
	{
		if (cycle)
		{
			// Forward on even runs, backward on odd ones.
			float runs = Duration > 0 ? (currentTime - startTime) / Duration : 0;
			float step = runs - Mathf.Floor(runs);
			if (((int)Mathf.Floor(runs)) % 2 == 1)
			{
				step = 1.0f - step;
			}
			SetValue(Interpolate(Interpolator.EaseInOut(step, easingType)));
			return;
		}

		float factor = GetInterpolationFactor(currentTime);
		if (factor >= 1.0f)
		{
			Cancel();
			SetValue(endValue);
		}
		else
		{
			SetValue(Interpolate(Interpolator.EaseInOut(factor, easingType)));
		}
	}

	private object Interpolate(float t)
	{
		if (startValue is Rect && endValue is Rect)
		{
			Rect a = (Rect)startValue;
			Rect b = (Rect)endValue;
			return new Rect(Mathf.Lerp(a.x, b.x, t), Mathf.Lerp(a.y, b.y, t),
				Mathf.Lerp(a.width, b.width, t), Mathf.Lerp(a.height, b.height, t));
		}
		float from = System.Convert.ToSingle(startValue);
		float to = System.Convert.ToSingle(endValue);
		return Mathf.Lerp(from, to, t);
	}

	protected object GetValue()
	{
		if (mProperty != null)
		{
			return mProperty.GetValue(mTarget, null);
		}
		if (mField != null)
		{
			return mField.GetValue(mTarget);
		}
		return null;
	}

	protected void SetValue(object value)
	{
		if (value == null)
		{
			return;
		}
		if (mProperty != null)
		{
			mProperty.SetValue(mTarget, value, null);
		}
		else if (mField != null)
		{
			mField.SetValue(mTarget, value);
		}
	}
}
