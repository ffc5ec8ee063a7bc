// Stand-in for NGUI's SpringPanel: eases a scroll view's panel to a target position.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public OnFinished onFinished;

	UIPanel mPanel;

	void Update()
	{
		if (mPanel == null) mPanel = GetComponent<UIPanel>();
		var trans = transform;
		var before = trans.localPosition;
		// Each step is a plain Lerp by strength times unscaled frame time, not the spring lerp
		// that NGUI's SpringPanel uses.
		var after = Vector3.Lerp(before, target, Mathf.Clamp01(strength * Time.unscaledDeltaTime));
		bool done = (after - target).sqrMagnitude < 0.01f;
		if (done) after = target;
		trans.localPosition = after;
		if (mPanel != null)
		{
			var co = mPanel.clipOffset;
			co.x -= after.x - before.x;
			co.y -= after.y - before.y;
			mPanel.clipOffset = co;
		}
		if (!done) return;
		enabled = false;
		if (onFinished != null) onFinished();
	}

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		var sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}
}
