// Stand-in for NGUI's UIProgressBar: a value from 0 to 1 shown by the foreground widget's width.
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
	/// <summary>The widget that shows the value; its full width is taken when the bar starts.</summary>
	public UIWidget foregroundWidget;

	[SerializeField] float mValue = 1f;
	int mFullWidth = -1;

	public float value
	{
		get { return mValue; }
		set
		{
			var val = Mathf.Clamp01(value);
			if (mValue == val) return;
			mValue = val;
			ForceUpdate();
		}
	}

	/// <summary>Shows the current value now.</summary>
	public void ForceUpdate()
	{
		if (foregroundWidget == null) return;
		if (mFullWidth < 0) mFullWidth = foregroundWidget.width;
		foregroundWidget.width = Mathf.RoundToInt(mFullWidth * mValue);
	}
}
