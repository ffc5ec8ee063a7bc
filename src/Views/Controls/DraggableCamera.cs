namespace Assets.Views.Controls
{
	/// <summary>
	/// A draggable camera that can be pulled back inside the bounds root on start and whenever that
	/// root moves or resizes.
	/// </summary>
	public class DraggableCamera : UIDraggableCamera
	{
		public bool SubscribeToBounds;
		public bool ConstraintOnStart = true;

		protected override void Start()
		{
			base.Start();
			if (ConstraintOnStart)
			{
				ConstrainToBounds(true);
			}
		}

		/// <summary>
		/// Subscribes only when rootForBounds carries a UIRect; OnDisable mirrors these checks so
		/// handlers are removed exactly as added.
		/// </summary>
		protected void OnEnable()
		{
			if (!SubscribeToBounds)
			{
				return;
			}

			var uiRect = rootForBounds.GetComponent<UIRect>();
			if (uiRect == null)
			{
				return;
			}

			uiRect.OnPositionChanged += OnBoundsChanged;
			uiRect.OnSizeChanged += OnBoundsChanged;
		}

		protected void OnDisable()
		{
			if (!SubscribeToBounds)
			{
				return;
			}

			var uiRect = rootForBounds.GetComponent<UIRect>();
			if (uiRect == null)
			{
				return;
			}

			uiRect.OnPositionChanged -= OnBoundsChanged;
			uiRect.OnSizeChanged -= OnBoundsChanged;
		}

		private void OnBoundsChanged()
		{
			ConstrainToBounds(true);
		}
	}
}
