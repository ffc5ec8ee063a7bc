#if NET_4_6 || NET_STANDARD_2_0
using UnityEngine;
#else
using UnityEngine;
#endif
using Assets.Views.Common.Misc;

/// <summary>
/// Basic example script that demonstrates implementation of balance effect controlled by a tween
/// </summary>
[AddComponentMenu("Tween Viewport")]
public class TweenViewport : UITweener
{
	public ViewportBalancer Balancer;

	protected override void OnUpdate(float factor, bool isFinished) { Balancer.Balance = factor * 2f - 1f; }
}
