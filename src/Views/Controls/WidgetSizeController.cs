using UnityEngine;

namespace Assets.Views.Controls
{
	/// <summary>
	/// Класс контроллирует размеры любого объекта носящего компонент UIWidget в зависимости от родительского объекта.
	/// </summary>
	public class WidgetSizeController : MonoBehaviour
	{
		/// <summary>
		/// Only FitKeepProportions exists, so the plain copy of the parent size further down never
		/// runs.
		/// </summary>
		public enum ResizeTypeEnum
		{
			FitKeepProportions
		}

		/// <summary>
		/// Стратегия изменения размеров.
		/// </summary>
		public ResizeTypeEnum ResizeStrategy;

		/// <summary>
		/// Виджет, относительно которого делаем ресайз.
		/// </summary>
		public UIWidget Parent;

		/// <summary>
		/// Изменяемый объект.
		/// </summary>
		protected UIWidget Target;

		/// <summary>
		/// Оригинальное соотношение сторон.
		/// </summary>
		protected float OriginalRatio;

		/// <summary>
		/// Makes the target's current size the new ratio and refits it.
		/// </summary>
		public void ForceUpdateSize()
		{
			TargetOnChange();
		}

		protected virtual void Awake()
		{
			// пересобираем таргет и его слушателей.
			if (Target != null)
			{
				// Removes any earlier handler so that repeated Awake calls do not stack listeners.
				Target.onChange -= TargetOnChange;
			}

			Target = FindTarget();
			Target.onChange += TargetOnChange;

			// обновляем слушателей на изменение размера родителя.
			if (Parent == null)
			{
				// Without a Parent nothing is resized, although the target handler is already
				// attached.
				return;
			}

			Parent.onChange += ParentChanged;
			TargetOnChange();
		}

		protected virtual void OnDestroy()
		{
			if (Parent != null)
			{
				Parent.onChange -= ParentChanged;
			}

			if (Target != null)
			{
				Target.onChange -= TargetOnChange;
			}
		}

		/// <summary>
		/// Находит объект (widget), который нужно ресайзить. По умолчанию, сам объект.
		/// </summary>
		protected virtual UIWidget FindTarget()
		{
			return GetComponent<UIWidget>();
		}

		/// <summary>
		/// Слушатель на изменение таргета.
		/// </summary>
		protected virtual void TargetOnChange()
		{
			// Runs whenever the target changes, including after its own SetDimensions, so the
			// ratio follows the last size.
			OriginalRatio = Target.width/(float) Target.height;
			ParentChanged();
		}

		/// <summary>
		/// Слушатель на изменение родителя.
		/// </summary>
		protected virtual void ParentChanged()
		{
			if (enabled == false || Parent == null)
			{
				return;
			}

			Vector2 parentSize = Parent.localSize;
			float parentRatio = parentSize.x/parentSize.y;
			Vector2 newSizeVector = new Vector2();

			if (ResizeStrategy == ResizeTypeEnum.FitKeepProportions)
			{
				// Fits inside the parent while keeping the ratio. Example: ratio 2 in a 300×100
				// parent (ratio 3) gives 200×100; in 300×200 (ratio 1.5) gives 300×150.
				if (OriginalRatio >= 1f)
				{
					// высота < ширины
					if (OriginalRatio <= parentRatio)
					{
						newSizeVector.y = parentSize.y;
						newSizeVector.x = parentSize.y*OriginalRatio;
					}
					else
					{
						newSizeVector.x = parentSize.x;
						newSizeVector.y = parentSize.x/OriginalRatio;
					}

				}
				else if (OriginalRatio >= parentRatio)
				{
					// высота >= ширины
					newSizeVector.x = parentSize.x;
					newSizeVector.y = parentSize.x/OriginalRatio;
				}
				else
				{
					newSizeVector.y = parentSize.y;
					newSizeVector.x = parentSize.y*OriginalRatio;
				}
			}
			else
			{
				newSizeVector = parentSize;
			}

			// Sizes are truncated to whole units.
			Target.SetDimensions((int)newSizeVector.x, (int)newSizeVector.y);

		}
	}
}
