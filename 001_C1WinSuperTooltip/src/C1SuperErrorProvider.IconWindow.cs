namespace C1.Win.SuperTooltip
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	public partial class C1SuperErrorProvider
	{
		/// <summary>
		/// Represents a window that displays an animated icon next to the control that has an
		/// associated error text.
		/// </summary>
		internal class IconWindow : Control
		{
			ErrorInfo _errorInfo;
			C1SuperErrorProvider _superErrorProvider;

			bool _hot; // Determines whether "hot" image should be displayed (if any)
			bool _antiphased;             // Determines whether the icon blinks in the opposite phase.


			bool _blinkFlag = true;   // Indicates whether an icon has to be shown.

			public IconWindow(C1SuperErrorProvider superErrorProvider, ErrorInfo errorInfo)
			{
				_superErrorProvider = superErrorProvider;
				_errorInfo = errorInfo;
				this.SetStyle(ControlStyles.Selectable, false);
				this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
				this.SetStyle(ControlStyles.UserPaint, true);
				this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
				this.BackColor = Color.Transparent;
			}

			/// <summary>
			/// Gets or sets a value indicating whether the icon should be antiphased.
			/// </summary>
			public bool Antiphased
			{
				get { return _antiphased && _superErrorProvider.Antiphased; }
				set { _antiphased = value; }
			}

			/// <summary>
			/// Updates a position of control's icon.
			/// </summary>
			/// <param name="increment">Value determining whether a blink counter should be incremented.</param>
			public void UpdateBounds(bool increment)
			{
				// Blink ticks leave a hovered icon alone, so it stays visible and its count does
				// not drop.
				if (increment && _hot) return;

				this._blinkFlag = true;
				Bounds = _errorInfo.GetIconBounds(_hot);
				if (!_hot)
				{
					if (_superErrorProvider.BlinkStyle == ErrorBlinkStyle.AlwaysBlink)
					{
						// XOR with Antiphased inverts the phase for every other icon.
						_blinkFlag = _superErrorProvider.BlinkingFlag ^ Antiphased;
					}
					else if (_superErrorProvider.BlinkStyle == ErrorBlinkStyle.BlinkIfDifferentError)
					{
						if (_errorInfo.IsToolTipped)
						{
							// The tooltip has been shown, so stop blinking.
							//
							_errorInfo.BlinkCount = 0;
						}
						else
						{
							// Even counts show the icon, odd counts hide it
							//
							_blinkFlag = ((_errorInfo.BlinkCount & 1) == 0);

							if (increment && _errorInfo.BlinkCount > 0) --_errorInfo.BlinkCount;
						}
					}
				}
				Invalidate();
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				if (_blinkFlag)
				{
					e.Graphics.DrawImage(_superErrorProvider.GetIconImage(_hot), this.ClientRectangle);
				}
			}

			protected override void OnMouseClick(MouseEventArgs e)
			{
				base.OnMouseClick(e);
				IconClickEventArgs args = new IconClickEventArgs(
					_errorInfo.Control, _errorInfo.Error, e.Button, e.Clicks,
					this.PointToScreen(e.Location));
				_superErrorProvider.OnIconClick(args);
			}

			protected override void OnMouseDoubleClick(MouseEventArgs e)
			{
				base.OnMouseDoubleClick(e);
				IconClickEventArgs args = new IconClickEventArgs(
					_errorInfo.Control, _errorInfo.Error, e.Button, e.Clicks,
					this.PointToScreen(e.Location));
				_superErrorProvider.OnIconDoubleClick(args);
			}

			protected override void OnMouseEnter(System.EventArgs e)
			{
				base.OnMouseEnter(e);
				// Hot tracking is used only when there is a hot image or a blinking style.
				// Hovering keeps the icon shown.
				if (_superErrorProvider.ImageHot != null ||
					_superErrorProvider.BlinkStyle != ErrorBlinkStyle.NeverBlink)
				{
					_hot = true;
					this.UpdateBounds(false);
				}
			}

			protected override void OnMouseLeave(System.EventArgs e)
			{
				base.OnMouseLeave(e);
				if (_hot)
				{
					_hot = false;
					this.UpdateBounds(false);
				}
			}
		}
	}
}
