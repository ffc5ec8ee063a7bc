// Stand-in for NGUI's UIButton: a clickable widget container.
public class UIButton : UIWidgetContainer
{
}
