/*
 * Tracks one control's error text, icon alignment and padding, and owns the IconWindow that draws
 * the error icon beside that control. The constructor subscribes to the control's handle,
 * geometry, visibility, parent and dispose events, and these handlers hide, recreate or reposition
 * the icon window. ShowError builds the window inside the control's parent, sets its tooltip text,
 * seeds the blink count and starts the owner's timer. HideError clears the tooltip and disposes
 * the window. When the control is disposed, the handlers are detached and the owner drops this
 * entry from its hash-sorted list.
 */
namespace C1.Win.SuperTooltip
{
	using System;
	using System.Windows.Forms;
	using System.Drawing;

	public partial class C1SuperErrorProvider
	{
		internal class ErrorInfo
		{
			private C1SuperErrorProvider _owner;
			private Control _control;
			private string _error = string.Empty;
			private ErrorIconAlignment _iconAlignment = ErrorIconAlignment.MiddleRight;
			private int _iconPadding;
			/// <summary>
			/// Fixed at construction because the owner keeps its list sorted by this value and
			/// binary-searches it; changing it later would break lookups and removal.
			/// </summary>
			private int _hash; // hash value associated with _control

			private IconWindow _iconWindow = null; // Window that displays the blinking icon

			#region ** hot tracking support

			/// <summary>
			/// Remaining blink ticks: IconWindow shows the icon on even values, hides it on odd
			/// values and decrements on each timer tick. The owner's timer stops once every entry
			/// reaches zero, unless the style is AlwaysBlink.
			/// </summary>
			private int _blinkCount;        // determines icons animation
			/// <summary>
			/// Set by the owner when the tooltip pops up over this icon; while true, IconWindow
			/// forces the blink count to zero so blinking stops.
			/// </summary>
			private bool _isToolTipped;     // whether corresponding tip appeared early

			#endregion

			#region ** Object Model

			public ErrorInfo(C1SuperErrorProvider owner, Control control, int hash)
			{
				_owner = owner;
				_control = control;
				_hash = hash;

				FinishInitialization();
			}

			public void Dispose()
			{
				HideError();
				FinalizeControlSubClass();
			}

			public int Hash
			{
				get { return _hash; }
			}

			public Control Control
			{
				get { return _control; }
			}

			public IconWindow IconWnd
			{
				get { return _iconWindow; }
			}

			public string Error
			{
				get { return _error; }
				set
				{
					if (value == null) value = string.Empty;
					// An unchanged text is ignored, so blinking only restarts for a different
					// error. Under AlwaysBlink every assignment is re-applied. Example: setting
					// "Required" twice under BlinkIfDifferentError makes the second call do
					// nothing.
					if (!_error.Equals(value) || _owner.BlinkStyle == ErrorBlinkStyle.AlwaysBlink)
					{
						_error = value;
						// New text resets the popup flag so the icon may blink again.
						_isToolTipped = false;
						if (value.Length == 0)
						{
							HideError();
						}
						else
						{
							ShowError();
						}
					}
				}
			}

			public ErrorIconAlignment IconAlignment
			{
				get { return _iconAlignment; }
				set
				{
					if (_iconAlignment != value)
					{
						_iconAlignment = value;
						InvalidateIcon(false);
					}
				}
			}

			public int IconPadding
			{
				get { return _iconPadding; }
				set
				{
					if (_iconPadding != value)
					{
						_iconPadding = value;
						InvalidateIcon(false);
					}
				}
			}

			public int BlinkCount
			{
				get { return _blinkCount; }
				set { _blinkCount = value; }
			}

			public bool IsToolTipped
			{
				get { return _isToolTipped; }
				set { _isToolTipped = value; }
			}

			#endregion

			#region ** Limited "implementation"

			// Initializes ErrorInfo instance.
			//
			private void FinishInitialization()
			{
				Control ctl = _control;
				ctl.HandleCreated += new EventHandler(OnOwnerHandleCreated);
				ctl.HandleDestroyed += new EventHandler(OnOwnerHandleDestroyed);
				ctl.LocationChanged += new EventHandler(OnOwnerGeometryChanged);
				ctl.SizeChanged += new EventHandler(OnOwnerGeometryChanged);
				ctl.VisibleChanged += new EventHandler(OnOwnerVisibleChanged);
				ctl.ParentChanged += new EventHandler(OnOwnerParentChanged);
				ctl.Disposed += new EventHandler(OnOwnerDisposed);
			}

			private void FinalizeControlSubClass()
			{
				Control ctl = _control;
				ctl.HandleCreated -= new EventHandler(OnOwnerHandleCreated);
				ctl.HandleDestroyed -= new EventHandler(OnOwnerHandleDestroyed);
				ctl.LocationChanged -= new EventHandler(OnOwnerGeometryChanged);
				ctl.SizeChanged -= new EventHandler(OnOwnerGeometryChanged);
				ctl.VisibleChanged -= new EventHandler(OnOwnerVisibleChanged);
				ctl.ParentChanged -= new EventHandler(OnOwnerParentChanged);
				ctl.Disposed -= new EventHandler(OnOwnerDisposed);

				// Emptying the text makes any later ShowError a no-op for this detached entry.
				_error = string.Empty;
			}

			private void OnOwnerGeometryChanged(Object sender, EventArgs evArgs)
			{
				InvalidateIcon(false);
			}

			private void OnOwnerHandleCreated(object sender, EventArgs e)
			{
				ShowError();
			}

			private void OnOwnerHandleDestroyed(object sender, EventArgs e)
			{
				HideError();
			}

			/// <summary>
			/// Hide-then-show rebuilds the window; if the control is now hidden, ShowError creates
			/// nothing and the icon stays gone.
			/// </summary>
			private void OnOwnerVisibleChanged(object sender, EventArgs e)
			{
				HideError();
				ShowError();
			}

			/// <summary>
			/// The icon lives in the old parent's Controls, so it must be disposed and recreated
			/// under the new parent.
			/// </summary>
			private void OnOwnerParentChanged(object sender, EventArgs e)
			{
				HideError();
				ShowError();
			}

			private void OnOwnerDisposed(object sender, EventArgs e)
			{
				FinalizeControlSubClass();
				// The owner locates this entry by Hash plus reference equality on Control before
				// removing it.
				_owner._RemoveErrorInfo(this);
			}

			#endregion

			/// <summary>
			/// Displays the icon for the current error. Does nothing if error is <see cref="String.Empty"/>.
			/// </summary>
			private void ShowError()
			{
				if (_error.Length > 0)
				{
					Control ownerControl = _control;

					if (_iconWindow == null)
					{
						// RecreatingHandle lets the icon come back during a handle recreation,
						// when Created may be false.
						if (ownerControl.Created || ownerControl.RecreatingHandle)
						{
							if (ownerControl.Visible)
							{
								Control ownerControlParent = ownerControl.Parent;

								if (ownerControlParent != null && !ownerControlParent.Disposing && !ownerControlParent.IsDisposed)
								{
									_iconWindow = new IconWindow(this._owner, this);
									// Adding the icon as a sibling keeps it in the parent's
									// coordinates, which are the same ones that Control.Bounds
									// uses in GetIconBounds.
									ownerControlParent.Controls.Add(_iconWindow);
									_iconWindow.BringToFront();

									_iconWindow.UpdateBounds(false);
								}
							}
						}
					}

					if (_iconWindow != null)
					{
						if (_owner.ToolTip != null)
						{
							_owner.ToolTip.SetToolTip(_iconWindow, _error);
						}

						// Each call flips the owner's shared flag, so icons shown one after
						// another alternate phase.
						_iconWindow.Antiphased = _owner.ToggleNextIconAntiphased();
					}

					if (_iconWindow != null)
					{
						switch (_owner.BlinkStyle)
						{
							case ErrorBlinkStyle.AlwaysBlink:
								_blinkCount = 0; // No animation
								break;

							case ErrorBlinkStyle.BlinkIfDifferentError:
								// Each blink takes two ticks: one shown, one hidden.
								//
								_blinkCount = _owner.BlinkCount * 2;
								// Example: the default owner BlinkCount of 5 gives 10 ticks, or 11
								// when antiphased. The odd start hides the icon first while the
								// other icons show.
								if (_iconWindow.Antiphased)
								{
									// Antiphased icons get one extra tick so they blink in the opposite phase
									++_blinkCount;
								}
								break;

							default:
								_blinkCount = 0;
								break;
						}

						// Timer use is skipped when BlinkStyle reports NeverBlink, which also
						// happens whenever the blink rate is 0.
						if (_owner.BlinkStyle != ErrorBlinkStyle.NeverBlink)
						{
							_owner._EnsureTimerStart();
						}
					}
				}
			}

			private void HideError()
			{
				if (_iconWindow != null)
				{
					_blinkCount = 0; // No animation

					if (_owner.ToolTip != null)
					{
						// The tooltip association is removed before the window is disposed.
						_owner.ToolTip.SetToolTip(_iconWindow, null);
					}

					Control parent = _iconWindow.Parent;
					_iconWindow.Dispose();
					_iconWindow = null;
					// Repaints the area the icon covered, but not when the parent itself is being
					// torn down.
					if (parent != null && !parent.Disposing && !parent.IsDisposed)
					{
						parent.Invalidate();
					}
				}
			}

			/// <summary>
			/// Returns the current bounds of the controls's icon.
			/// </summary>
			/// <remarks>
			/// The icon is padded from the designated alignment of the control
			/// by the icon padding.
			/// </remarks>
			/// <param name="hot">Whether image size should be retrieved as for hot state.</param>
			/// <returns>The bounding rectangle of the icon.</returns>
			internal Rectangle GetIconBounds(bool hot)
			{
				int xLocation = 0;
				int yLocation = 0;
				// The hot image may differ in size from the normal one, so the bounds shift while
				// hovering.
				Size iconSize = _owner.GetIconImage(hot).Size;
				Rectangle cb = _control.Bounds;
				switch (_iconAlignment)
				{
					case ErrorIconAlignment.TopLeft:
					case ErrorIconAlignment.MiddleLeft:
					case ErrorIconAlignment.BottomLeft:
						// Example: Left 100, icon width 16, padding 3 gives x = 81. For right
						// alignment, Right 200 gives x = 203.
						xLocation = cb.Left - iconSize.Width - _iconPadding;
						break;
					case ErrorIconAlignment.TopRight:
					case ErrorIconAlignment.MiddleRight:
					case ErrorIconAlignment.BottomRight:
						xLocation = cb.Right + _iconPadding;
						break;

				}

				switch (_iconAlignment)
				{
					case ErrorIconAlignment.TopLeft:
					case ErrorIconAlignment.TopRight:
						yLocation = cb.Top;
						break;
					case ErrorIconAlignment.MiddleLeft:
					case ErrorIconAlignment.MiddleRight:
						// Example: Top 50, Height 20, icon height 16 gives y = 52; integer
						// division rounds odd gaps down.
						yLocation = cb.Top + (cb.Height - iconSize.Height) / 2;
						break;
					case ErrorIconAlignment.BottomLeft:
					case ErrorIconAlignment.BottomRight:
						yLocation = cb.Bottom - iconSize.Height;
						break;
				}
				return new Rectangle(xLocation, yLocation, iconSize.Width, iconSize.Height);
			}

			internal void InvalidateIcon(bool increment)
			{
				// The owner's blink timer passes true to advance the blink count; with no window,
				// nothing happens.
				if (_iconWindow != null) _iconWindow.UpdateBounds(increment);
			}
		}
	}
}
