using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Properties 
{
	/// <summary>
	///  ColorControl shows a palette of selectable colors.
	///  A user can select a color by mouse click. If a user does a right-mousebutton click,
	///  a color selection dialog appears for changing the color of a single palette entry.
	/// </summary>
	class ColorControl : System.Windows.Forms.UserControl
	{ 
		private System.Windows.Forms.Panel pnlContainer;

		public event EventHandler ColorSelected;
		public event EventHandler ItemDoubleClicked;

		private DoubleBufferedPanel pnlColors;

		private ArrayList _colorPalette = new ArrayList();

		/// <summary>
		/// Reused for every edit and recreated in changeColor once disposed.
		/// </summary>
		private ColorPicker colorPicker1 = new ColorPicker();

		/// <summary>
		/// -1 in row or column means no selection, as tested by IsColorSelected.
		/// </summary>
		private int _selectedColumn = -1;
		private int _selectedRow = -1;
		private int _buttonSize = 10;
		private bool _MouseDown;

		private bool _showSelected = true;
		private Color _selectedColor = Color.White;
		private int _paletteColumns;
		private int _paletteRows;

		private bool _hasFixedSize = false;
		/// <summary>
		/// -1 means all rows are visible.
		/// </summary>
		private int _maxVisibleRowsInFixedSizeMode = -1;

		public ColorControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			this.SizeChanged += new System.EventHandler(handle_ColorControl_SizeChanged);

			pnlColors.Paint += new PaintEventHandler(handle_pnlColors_Paint);
			pnlColors.MouseUp += new MouseEventHandler(handle_pnlColors_MouseUp);
			pnlColors.MouseDown += new MouseEventHandler(handle_pnlColors_MouseDown);
			pnlColors.DoubleClick += new EventHandler(handle_pnlColors_DoubleClick);

			// A palette taller than the container scrolls instead of being cut off.
			this.pnlContainer.AutoScroll = true;
		}


		public void Init()
		{		
			// if RegioApplication is not initialized yet, it must only be initialized at runtime (VS Designer doesnt like it) 
			if (!RegioApplication.IsRunning) return;

			// read color palette
			_colorPalette = PaletteManager.GetManager().GetColorPalette();

			// With an empty palette, _paletteColumns keeps its previous value.
			_paletteRows = _colorPalette.Count;
			if (_paletteRows > 0)
			{
				_paletteColumns = ((ArrayList)_colorPalette[0]).Count;
			}

			// The row count may have changed, so the stored fixed-size limit is applied again.
			if (_hasFixedSize)
			{
				SetSizeFixed(_maxVisibleRowsInFixedSizeMode);
			}
			else
			{									
				updateDisplayPanelSize();
			}

			// draw colors
			pnlColors.Refresh();
		}

		/// <summary>
		/// "workaround" for properties as without ButtonSize property the control cannot be correctly
		/// resized by the the designer at run-time.
		/// </summary>
		public int ButtonSize
		{
			get
			{
				return _buttonSize;
			}
			set
			{
				_buttonSize = value;
			}
		}

		/// <summary>
		/// show, which color is selected?
		/// </summary>
		public bool ShowSelected
		{
			get
			{
				return _showSelected;
			}
			set
			{
				_showSelected = value;
				// Repaints so the selection frame appears or disappears at once.
				pnlColors.Refresh();
			}
		}


    	/// <summary>
		/// return, which color is selected
		/// </summary>
		public Color SelectedColor
		{
			get
			{
				// Indices outside the current palette fall back to the last value assigned through
				// the setter.
				if (_selectedRow >= 0 && _selectedRow < _colorPalette.Count) {
					ArrayList colors = (ArrayList) _colorPalette[_selectedRow];
					if (_selectedColumn >= 0 && _selectedColumn < colors.Count) {
						return ((ColorContainer) colors[_selectedColumn]).MyColor;
					}
					return _selectedColor;
				}
				else 
				{
					return _selectedColor;
				}
			}
			set
			{							
				// Set selection
				_selectedColor = value;
				// Cleared before the search, so a colour not in the palette leaves nothing
				// selected while the getter still returns it.
				_selectedRow = -1;
				_selectedColumn = -1;
				
				bool found = false;

				for(int row = 0 ; row < _colorPalette.Count ; row++) 
				{
					for(int col = 0 ; col < ((ArrayList) _colorPalette[row]).Count ; col++) 
					{
						// Compares ARGB values, so alpha counts and a named colour matches an
						// equal palette entry. The first match in row order wins.
						if(value.ToArgb() == ((ColorContainer)((ArrayList)_colorPalette[row])[col]).MyColor.ToArgb())
						{
							found = true;
							_selectedRow = row;
							_selectedColumn = col;
							break;
						}
					}
					if(found)
					{
						// The inner break only leaves the column loop, so the flag stops the row
						// loop too.
						break;
					}
				}

				// Draw selection
				pnlColors.Refresh();
			}
		}


		public bool IsColorSelected
		{
			get { return (_selectedRow != -1) && (_selectedColumn != -1); }
		}


		public void SetButtonSize()
		{
			// resize color buttons
			try 
			{
				// Integer division, so 95 px over 8 columns gives 11. When _paletteColumns is
				// still 0, the DivideByZeroException is swallowed and ButtonSize keeps its old
				// value.
				ButtonSize = pnlColors.Width / _paletteColumns;
			} 
			catch 
			{
			}
		}


		/// <summary>
		/// Reset selection.
		/// </summary>
		public void Reset()
		{
			_selectedColumn = -1;
			_selectedRow = -1;
			pnlColors.Refresh();
		}


		/// <summary>
		/// Set the control size such that all panes can be fully displayed.
		/// </summary>
		public void SetSizeFixed(int maxVisibleRows)
		{			
			_hasFixedSize = true;					
			_maxVisibleRowsInFixedSizeMode = maxVisibleRows;

			int visibleRows = -1;

			// simulate infinite display
			if (maxVisibleRows == -1)
			{
				// -1 means no row limit, so every palette row is shown.
				visibleRows = _paletteRows;
			}
			else
			{
				// compute minimum
				visibleRows = Math.Min(maxVisibleRows, _paletteRows);		
			}

			// Sized from _buttonSize, not from the display params. For example, 10 px buttons, 8
			// columns and 3 rows give 80 x 30.
			Size newSize = new Size(
				_buttonSize * _paletteColumns, 
				_buttonSize * visibleRows);

			// Setting Size raises SizeChanged, which already calls updateDisplayPanelSize. When
			// the size is unchanged no event fires, so the inner panel is updated directly.
			if (!newSize.Equals(this.Size)) 
			{
				this.Size = newSize;				
			} 
			else 
			{				
				updateDisplayPanelSize();
			}
		}

		/// <summary>
		/// Update the size of the pnlColors control.
		/// </summary>
		private void updateDisplayPanelSize()
		{
			// move the displayPanel to top left
			pnlColors.Location = new Point(0, 0);

			// width: good as is since scrolling direction
			pnlColors.Width = pnlContainer.Width;

			// height: attach to resulting height of the palette rows
			PaletteDisplayParams pdp = PaletteTools.CreateColorPaletteDisplayParams(pnlColors.Size, _colorPalette);			
			// Height covers every row plus one gap above, between and below the rows. For example,
			// 4 rows of 10 px buttons with a 2 px gap give 4*10 + 5*2 = 50 px.
			pnlColors.Height = pdp.RowCount * pdp.ButtonSize + (pdp.RowCount + 1) * pdp.MinDistance;
						
			// adjust to scrollbar visibility
			if( pnlContainer.VerticalScroll.Visible )
			{
				// subtract vertical scrollbar width from displayPanel width
				pnlColors.Width = pnlContainer.Width - SystemInformation.VerticalScrollBarWidth;

				// re-compute display params
				pdp = PaletteTools.CreateColorPaletteDisplayParams(pnlColors.Size, _colorPalette);			
				// Display params depend on the panel size, so they are computed again for the
				// narrower width.
				pnlColors.Height = pdp.RowCount * pdp.ButtonSize + (pdp.RowCount + 1) * pdp.MinDistance;

				// adjust displayPanel top to scrolled position
				pnlColors.Location = new Point(0,pnlContainer.VerticalScroll.Value * -1);
			}

			// if panel is centered, the palette is horizontally centered inside the panel!
			if( !pnlContainer.VerticalScroll.Visible )
			{
				int deltaX = (pnlContainer.Width - pnlColors.Width)/2;
				pnlColors.Location = new Point(deltaX, 0);
			}
		
			pnlColors.Invalidate();
		}

		
		/// <summary>
		/// Show color picker dialog for changing color and color name.
		/// </summary>
		private bool changeColor(int row, int col) 
		{	
			if(row != -1 && col != -1)
			{
				// in design time, the color picker can be disposed. In this case, create a
				//   local instance.
				if( colorPicker1.IsDisposed ) colorPicker1 = new ColorPicker();
				
				colorPicker1.CurrentColor = ((ColorContainer)((ArrayList)_colorPalette[row])[col]).MyColor;
				colorPicker1.Location = getDisplayLocation(colorPicker1);
				// These calls bracket the modal dialog and must stay paired.
				GuiManager.Instance.BeforeShowModalDialog();
				DialogResult res = colorPicker1.ShowDialog(this);
				GuiManager.Instance.AfterShowModalDialog();
				
				if(res == DialogResult.OK)
				{
					Color newColor = colorPicker1.CurrentColor;
					((ColorContainer)((ArrayList)_colorPalette[row])[col]).MyColor = newColor;
				
					// Update display
					Graphics graphics = pnlColors.CreateGraphics();					
					// Only the edited cell is redrawn here; the caller redraws the selection
					// frames afterwards.
					drawColorRect(graphics, row, col, newColor, PaletteTools.CreateColorPaletteDisplayParams(pnlColors.Size, _colorPalette));								
					graphics.Dispose();

					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// position the dialog near the control 
		/// </summary>
		/// <param name="c">The control you want to show</param>
		/// <returns> location of the dialog </returns>
		private System.Drawing.Point getDisplayLocation(Control c)
		{		
			System.Drawing.Point cursorPos = Cursor.Position;
			// Keeps the dialog on screen. For example, on a 1920 px wide screen with a 300 px
			// dialog and the cursor at X 1800, X becomes 1920 - 350 = 1570.
			if (((cursorPos.X + c.Width) > Screen.FromControl(this).Bounds.Right))
			{
				cursorPos.X = Screen.FromControl(this).Bounds.Right - (c.Width + 50);
			}
			if (((cursorPos.Y + c.Height) > Screen.FromControl(this).Bounds.Bottom))
			{
				cursorPos.Y = Screen.FromControl(this).Bounds.Bottom - (c.Height + 75);
			}
			return cursorPos;
		}


		/// <summary>
		/// draw a color display icon at the given z-Position
		/// </summary>
		private void drawColorRect(Graphics graphics, int row, int column, Color color, PaletteDisplayParams pdp)
		{					
			Point p = PaletteTools.GetColorPosition(row, column, pdp);
			Rectangle rect = new Rectangle(p.X, p.Y, pdp.ButtonSize,  pdp.ButtonSize);
				
			// Clips to the cell so the preview rendering cannot paint over neighbouring cells. The
			// clip is reset afterwards because the paint loop reuses the same Graphics.
			graphics.SetClip(rect);

			AttributePreview.Background = BackgroundType.White;
			AttributePreview.RenderColor(color, graphics);
					
			// draw a rectangle for selected entry?
			if(_selectedRow == row && _selectedColumn == column && _showSelected)
			{
				// Sunken frame: a gray outline, black top and left edges, white bottom and right
				// edges, all kept inside the cell.
				graphics.DrawRectangle(Pens.Gray, rect.Left + 1, rect.Top + 1, pdp.ButtonSize - 2, pdp.ButtonSize - 2);
                
				graphics.DrawLine(Pens.Black, new Point(rect.Left + 2, rect.Top + pdp.ButtonSize - 2), new Point(rect.Left + 2, rect.Top + 2));
				graphics.DrawLine(Pens.Black, new Point(rect.Left + 2, rect.Top + 2), new Point(rect.Left + pdp.ButtonSize - 2, rect.Top + 2));
				
				graphics.DrawLine(Pens.White, new Point(rect.Left + 3, rect.Top + pdp.ButtonSize - 1), new Point(rect.Left + pdp.ButtonSize - 1, rect.Top + pdp.ButtonSize - 1));
				graphics.DrawLine(Pens.White, new Point(rect.Left + pdp.ButtonSize - 1, rect.Top + pdp.ButtonSize - 1), new Point(rect.Left + pdp.ButtonSize - 1, rect.Top + 3));
			}
						
			graphics.ResetClip();
		}


		/// <summary>
		/// Get coordinates of the color with the corresponding screen coordinates.
		/// </summary>
		private PaletteEntryPosition getEntryPosition(Point positionInDisplay, PaletteDisplayParams pdp)
		{
			return PaletteTools.GetColorPosition(positionInDisplay, pdp);
		}


		private void handle_pnlColors_Paint(object sender, PaintEventArgs e)
		{					
			// A disabled control shows a plain control-coloured area with no colours.
			if (!this.Enabled) 
			{
				e.Graphics.FillRectangle(SystemBrushes.Control, 0, 0, pnlColors.Width, pnlColors.Height);
			}
			else 
			{			
				if(_colorPalette != null) 
				{
					if( _colorPalette.Count > 0 ) 
					{
						try 
						{
							PaletteDisplayParams pdp = PaletteTools.CreateColorPaletteDisplayParams(pnlColors.Size, _colorPalette);

							pnlColors.SuspendLayout();

							//draw background
							e.Graphics.FillRectangle(Brushes.LightYellow, 0, 0, pnlColors.Width, pnlColors.Height);

							//draw items					
							for (int curRow = 0; curRow < pdp.RowCount; curRow ++)
							{
								for (int curCol = 0; curCol < pdp.ColumnCount; curCol ++)
								{
									// Assumes every row holds at least pdp.ColumnCount entries;
									// any failure is handled in the catch below.
									Color color = ((ColorContainer)((ArrayList)_colorPalette[curRow])[curCol]).MyColor;
							
									drawColorRect(e.Graphics,curRow, curCol, color,pdp);
								}
							}
						
							pnlColors.ResumeLayout();
						} 
						catch (Exception ex)
						{
							GuiTools.HandleUnexpectedException(this, ex);
						}
					}
				}	
			}
		}


		private void handle_ColorControl_SizeChanged(object sender, System.EventArgs e)
		{
			updateDisplayPanelSize();
		}


		private void handle_pnlColors_MouseUp(object sender, MouseEventArgs e)
		{			 			
			try
			{
				// Only a press that started on the panel leads to selection or editing on release.
				if (_MouseDown)
				{				
					PaletteDisplayParams pdp = PaletteTools.CreateColorPaletteDisplayParams(pnlColors.Size, _colorPalette);
				
					// In case of right-Click, show color editing dialog
					if (e.Button == MouseButtons.Right)
					{
						PaletteEntryPosition position = getEntryPosition(e.Location, pdp);
						
						// Rows may differ in length, so the column is checked against the clicked
						// row's own count.
						if((position.Row < 0) || (position.Column < 0) || position.Row > _colorPalette.Count - 1 || position.Column > ((ArrayList)_colorPalette[position.Row]).Count - 1)
							return;
						
						if(changeColor(position.Row, position.Column))
						{
							int oldRow = _selectedRow;
							int oldColumn = _selectedColumn;

							_selectedRow = position.Row;
							_selectedColumn = position.Column;

							// redraw previous and new selection
							Graphics graphics = pnlColors.CreateGraphics();
							if (oldRow > -1 && oldColumn > -1 && oldRow < _colorPalette.Count && oldColumn < ((ArrayList)_colorPalette[oldRow]).Count)
							{
								Color oldColor = ((ColorContainer)((ArrayList)_colorPalette[oldRow])[oldColumn]).MyColor;
								drawColorRect(graphics, oldRow, oldColumn, oldColor, pdp);
							}
							drawColorRect(graphics, _selectedRow, _selectedColumn, ((ColorContainer)((ArrayList)_colorPalette[_selectedRow])[_selectedColumn]).MyColor, pdp);
							graphics.Dispose();

							if (ColorSelected != null)
							{
								ColorSelected(this, e);
							}
						}
					}
					else
					{
						// select color
						int oldRow = _selectedRow;
						int oldColumn = _selectedColumn;

						PaletteEntryPosition position = getEntryPosition(e.Location, pdp);
						int newRow = position.Row;
						int newColumn = position.Column;
						
						if((newRow < 0) || (newColumn < 0) || newRow > _colorPalette.Count - 1 || newColumn > ((ArrayList)_colorPalette[newRow]).Count - 1)
							return;	

						_selectedRow = newRow;
						_selectedColumn = newColumn;
					
						// Draw selection
						Graphics graphics = pnlColors.CreateGraphics();
						pnlColors.SuspendLayout();
						// The palette can be replaced by Init after a selection was made, so the
						// old indices may no longer be valid.
						if (oldRow > -1 && oldColumn > -1 && oldRow < _colorPalette.Count && oldColumn < ((ArrayList)_colorPalette[oldRow]).Count)
						{
							Color oldColor = ((ColorContainer)((ArrayList)_colorPalette[oldRow])[oldColumn]).MyColor;
							drawColorRect(graphics, oldRow, oldColumn, oldColor, pdp);
						}
						drawColorRect(graphics, _selectedRow, _selectedColumn, ((ColorContainer)((ArrayList)_colorPalette[_selectedRow])[_selectedColumn]).MyColor, pdp);
						pnlColors.ResumeLayout();
						graphics.Dispose();
										
						if (ColorSelected != null)
						{
							ColorSelected(this, e);
						}
					}
					_MouseDown = false;
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
		private void handle_pnlColors_MouseDown(object sender, MouseEventArgs e)
		{
			_MouseDown = true;
		}


		private void handle_pnlColors_DoubleClick(object sender, EventArgs e)
		{			
			try
			{
				// Notify listeners
				if (this.ItemDoubleClicked != null) 
				{
					// Listeners get null event args. The first click's MouseUp has already updated
					// the selection.
					this.ItemDoubleClicked(this, null);				
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pnlContainer = new System.Windows.Forms.Panel();
			this.pnlColors = new SymeLor.GeoMarketing.Gui.Properties.DoubleBufferedPanel();
			this.pnlContainer.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlContainer
			// 
			this.pnlContainer.Controls.Add(this.pnlColors);
			this.pnlContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlContainer.Location = new System.Drawing.Point(0, 0);
			this.pnlContainer.Name = "pnlContainer";
			this.pnlContainer.Size = new System.Drawing.Size(286, 254);
			this.pnlContainer.TabIndex = 0;
			// 
			// pnlColors
			// 
			this.pnlColors.Location = new System.Drawing.Point(29, 41);
			this.pnlColors.Name = "pnlColors";
			this.pnlColors.Size = new System.Drawing.Size(200, 100);
			this.pnlColors.TabIndex = 0;
			// 
			// ColorControl
			// 
			this.Controls.Add(this.pnlContainer);
			this.Name = "ColorControl";
			this.Size = new System.Drawing.Size(286, 254);
			this.pnlContainer.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
