// Stand-in for NGUI's UISlider: a progress bar that the user may drag.
public class UISlider : UIProgressBar
{
}
