// Stand-in for NGUI's UIDrawCall: the depth range of one batch; the stand-in panel makes none.
public class UIDrawCall
{
	public enum Clipping
	{
		None,
		SoftClip,
	}

	public int depthStart = int.MaxValue;
	public int depthEnd = int.MinValue;
}
