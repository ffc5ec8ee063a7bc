/*
 * Backs a keypad for typing map coordinates. Digit, minus, backspace and clear handlers edit
 * whichever of _x or _y IsSelectedX points at and mirror it into the X or Y text. OnApply passes
 * both integers to the callback given to Set. Magnitudes are capped at Limit, and the
 * RememberMinus flags carry a pending minus sign while the value is still 0, since an int cannot
 * hold -0.
 */
using System;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel
{
    public class MapPosContext : SimpleContext
    {
        protected const int Limit = 50000;

        public int _x;
        public int _y;

        protected bool RememberMinusX;
        protected bool RememberMinusY;

        public readonly StringProperty X = new StringProperty("0");
        public readonly StringProperty Y = new StringProperty("0");

        public readonly BoolProperty IsSelectedX = new BoolProperty(true);
        public readonly BoolProperty IsShowMapPosInput = new BoolProperty();

        private Action<int, int> _onApply;

        protected override void OnEnabled()
        {
            IsSelectedX.Set(true);
            IsShowMapPosInput.Set(false);
        }

        /// <summary>
        /// Must be called before OnApply, which invokes the stored callback.
        /// </summary>
        public MapPosContext Set(Action<int, int> func)
        {
            _onApply = func;
            return this;
        }
            

        protected void AddDigit(int digit)
        {
            if (IsSelectedX)
                AddDigit(digit, X, ref _x, ref RememberMinusX);
            else
                AddDigit(digit, Y, ref _y, ref RememberMinusY);
        }

        /// <summary>
        /// Appends a digit to the magnitude, caps it at Limit and restores the sign. For example,
        /// -12 then 3 gives -123; 6000 then 0 gives 60000, capped to 50000; a pending minus on 0
        /// then 5 gives -5 and clears the flag.
        /// </summary>
        protected void AddDigit(int digit, StringProperty prop, ref int val, ref bool rememberMinus)
        {

            if (val < 0)
                rememberMinus = true;

            val = Math.Abs(val)*10 + digit;

            if (Math.Abs(val) > Limit)
                val = Limit;

            if (rememberMinus){
                val = -val;
                rememberMinus = false;
            }

            prop.Set(val);
        }

        /// <summary>
        /// Integer division truncates toward zero, so -12 becomes -1 and -5 becomes 0. In the
        /// latter case OnClickMinus turns the value back into a lone "-", so the sign stays on
        /// screen.
        /// </summary>
        protected void RemoveDigit()
        {

            if (IsSelectedX){
                var isMinus = _x < 0 || RememberMinusX;
                _x /= 10;
                X.Set(_x);
                if (isMinus){
                    if (_x == 0)
                        OnClickMinus();
                }
            } else{
                var isMinus = _y < 0 || RememberMinusY;
                _y /= 10;
                Y.Set(_y);
                if (isMinus){
                    if (_y == 0)
                        OnClickMinus();
                }
            }
        }

        /// <summary>
        /// Flips the sign of the selected value. At 0 the text shows "-", and the RememberMinus
        /// flag makes the next digit negative.
        /// </summary>
        public void OnClickMinus()
        {
            if (IsSelectedX){
                _x = -_x;
                var res = _x.ToString();
                if (_x == 0){
                    res = "-";
                    RememberMinusX = true;
                }
                X.Set(res);
            } else{
                _y = -_y;
                var res = _y.ToString();
                if (_y == 0){
                    res = "-";
                    RememberMinusY = true;
                }
                Y.Set(res);
            }
        }

        public void OnClickBackspace(){
            RemoveDigit();
        }

        public void OnClearCoord()
        {
            (IsSelectedX ? X : Y).Set(0);
            if (IsSelectedX){
                _x = 0;
            } else{
                _y = 0;
            }
        }

        protected void OnClearAll()
        {
            _x = 0;
            _y = 0;
            X.Set(_x);
            Y.Set(_y);
        }

        public void OnEnterX()
        {
            IsSelectedX.Set(true);
        }

        public void OnEnterY()
        {
            IsSelectedX.Set(false);
        }

        public void OnApply(){
            _onApply(_x, _y);
            OnHide();
        }

        /// <summary>
        /// Opening the input always starts on X with both coordinates cleared; closing keeps the
        /// values.
        /// </summary>
        public void OnShowHide()
        {
            IsShowMapPosInput.Set(!IsShowMapPosInput);
            if (IsShowMapPosInput){
                IsSelectedX.Set(true);
                OnClearAll();
            }
        }

        public void OnHide()
        {
            IsShowMapPosInput.Set(false);
        }

        /// <summary>
        /// Each OnClickN handler adds its digit to the selected coordinate through AddDigit.
        /// </summary>
        public void OnClick1()
        {
            AddDigit(1);
        }

        public void OnClick2()
        {
            AddDigit(2);
        }

        public void OnClick3()
        {
            AddDigit(3);
        }

        public void OnClick4()
        {
            AddDigit(4);
        }

        public void OnClick5()
        {
            AddDigit(5);
        }

        public void OnClick6()
        {
            AddDigit(6);
        }

        public void OnClick7()
        {
            AddDigit(7);
        }

        public void OnClick8()
        {
            AddDigit(8);
        }

        public void OnClick9()
        {
            AddDigit(9);
        }

        public void OnClick0()
        {
            AddDigit(0);
        }
    }
}
