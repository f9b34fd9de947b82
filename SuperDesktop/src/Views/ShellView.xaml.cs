/*
 * Turns mouse, wheel and drag-drop input over a canvas of shell items into selection, rubber-band
 * selection, rename, zoom and drag operations on a ShellViewModel. Item-level mouse events are
 * caught by routed handlers on itemsControl, which bubble there before this control's own
 * OnMouseDown/OnMouseUp run for the same click. The private fields carry state from button down
 * through move to up: which button was pressed, the rubber-band origin, the items that band
 * selected, the drag anchor and a pending rename. Selection lives on the item view models, where
 * IsFirstSelected marks the anchor for Shift range selection. The DPI scale is pushed into the
 * view model on load, on data-context change and on DPI change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using SuperDesktop.Interop;
using SuperDesktop.Helpers;
using SuperDesktop.Mvvm;
using SuperDesktop.ViewModels;

namespace SuperDesktop.Views
{
	/// <summary>
	/// ShellView.xaml 的交互逻辑
	/// </summary>
	public sealed partial class ShellView: UserControl
	{
		/// <summary>
		/// Ascending ladder that Ctrl+wheel zoom walks one entry per notch; the sizes that
		/// UpdateDpiScale derives at common scales (16, 20, 24, 48, 60, 72) are all entries, so
		/// FindIndex can locate them.
		/// </summary>
		static readonly int[] IconSizes = { 16, 18, 20, 22, 24, 28, 32, 36, 40, 44, 48, 52, 60, 64, 72, 80, 88, 100, 112, 124, 136, 152, 168, 184, 204, 228, 256 };

		ShellViewModel ViewModel =>
			DataContext as ShellViewModel;

		static bool IsPressCtrl =>
			Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

		static bool IsPressShift =>
			Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

		bool isLeftClick;
		bool isRightClick;
		bool isDoubleClick;
		bool isRectSelecting;
		Point rectSelectStartPoint;
		bool isSelectedBeforeMouseDown;//是否已选中原始项
		/// <summary>
		/// Set when a plain click on the text of an already selected item schedules a rename;
		/// OnMouseDown clears it on a double click, which cancels the delayed rename in
		/// ItemMouseUp.
		/// </summary>
		bool isWaitBeginRename;
		Point itemMouseDownPoint;
		ShellItemView dragAnchorView;
		DragDropEffects dragDropEffects;
		/// <summary>
		/// Items that the current rubber band itself selected, so they can be deselected when the
		/// band shrinks away from them; null outside a band drag.
		/// </summary>
		List<ShellItemViewModel> rectSelectedItems;

		public ShellView()
		{
			InitializeComponent();
			// The item template's ShellItemViews reach the item handlers through the routed mouse
			// events: XAML cannot hook events of a type from this assembly inside a template.
			itemsControl.AddHandler(MouseDownEvent, new MouseButtonEventHandler((s, e) => { if (ItemViewOf(e) is { } v) ItemMouseDown(v, e); }));
			itemsControl.AddHandler(MouseMoveEvent, new MouseEventHandler((s, e) => { if (ItemViewOf(e) is { } v) ItemMouseMove(v, e); }));
			itemsControl.AddHandler(MouseUpEvent, new MouseButtonEventHandler((s, e) => { if (ItemViewOf(e) is { } v) ItemMouseUp(v, e); }));
			Loaded += (sender, e) => UpdateDpiScale();
			DataContextChanged += (sender, e) =>
			{
				if (e.NewValue is ShellViewModel)
					UpdateDpiScale();
			};
		}

		/// <summary>
		/// Walks up the visual parents from the element actually hit until it reaches a
		/// ShellItemView; it stops with null at the root or at a non-Visual such as a text element,
		/// so clicks outside any item are ignored.
		/// </summary>
		static ShellItemView ItemViewOf(RoutedEventArgs e)
		{
			var d = e.OriginalSource as DependencyObject;
			while (d is Visual && d is not ShellItemView)
				d = VisualTreeHelper.GetParent(d);
			return d as ShellItemView;
		}

		/// <summary>
		/// At 150% DpiScaleY is 1.5, so an unset size becomes 72 in icon view or 24 in list view;
		/// list view is always reset to 16 times the scale.
		/// </summary>
		void UpdateDpiScale()
		{
			var vm = ViewModel;
			if (ViewModelBase.IsDesignMode || !IsLoaded || vm == null)
				return;

			vm.DpiScale = VisualTreeHelper.GetDpi(this).DpiScaleY;
			if (vm.IconSize == 0)
				vm.IconSize = (int)((vm.IsListView ? 16 : 48) * vm.DpiScale);
			else if (vm.IsListView)
				vm.IconSize = (int)(16 * vm.DpiScale);
		}

		protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
		{
			base.OnDpiChanged(oldDpi, newDpi);
			UpdateDpiScale();
		}

		protected override void OnLostFocus(RoutedEventArgs e)
		{
			base.OnLostFocus(e);
			// Losing focus clears the whole selection, including the Shift anchor.
			if (ViewModel != null)
				foreach (var item in ViewModel.VisibleItems)
					item.IsSelected = item.IsFirstSelected = false;
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
			// These flags are read later by OnMouseUp and ItemMouseUp for the same click.
			isLeftClick = e.LeftButton == MouseButtonState.Pressed;
			isRightClick = e.RightButton == MouseButtonState.Pressed;
			isDoubleClick = e.ClickCount == 2;

			Focus();
			Keyboard.Focus(this);

			if (ViewModel != null)
				if (!ViewModel.VisibleItems.Any(x => x.IsHovered))
				{
					CaptureMouse();
					isRectSelecting = true;
					rectSelectStartPoint = e.GetPosition(this);
					if (!IsPressShift && !IsPressCtrl)
						foreach (var item in ViewModel.VisibleItems)
							item.IsSelected = item.IsFirstSelected = false;
				}
				else if (isDoubleClick)
				{
					isWaitBeginRename = false;
					ViewModel.Execute();
				}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			if (isRectSelecting)
			{
				// Outside the main box this control's Parent must be a ScrollViewer; the list
				// scrolls by however far the pointer is past an edge, e.g. 30 px above the top
				// lowers the offset by 30, clamped at 0.
				if (!ViewModel.IsMainBox)
				{
					var scrollViewer = (ScrollViewer)Parent;
					var pScrollViewer = e.GetPosition(scrollViewer);
					if (pScrollViewer.Y < 0)
						scrollViewer.ScrollToVerticalOffset(Math.Max(0, scrollViewer.VerticalOffset + pScrollViewer.Y));
					else if (pScrollViewer.Y > scrollViewer.ActualHeight)
						scrollViewer.ScrollToVerticalOffset(Math.Min(scrollViewer.ScrollableHeight, scrollViewer.VerticalOffset + pScrollViewer.Y - scrollViewer.ActualHeight));
				}

				var p = e.GetPosition(this);
				// Normalized from both corners so dragging up or left still gives a positive width
				// and height.
				var rect = new Rect
				{
					X = Math.Min(rectSelectStartPoint.X, p.X),
					Y = Math.Min(rectSelectStartPoint.Y, p.Y),
					Width = Math.Abs(rectSelectStartPoint.X - p.X),
					Height = Math.Abs(rectSelectStartPoint.Y - p.Y),
				};
				Canvas.SetLeft(selectRectangle, rect.X);
				Canvas.SetTop(selectRectangle, rect.Y);
				selectRectangle.Width = rect.Width;
				selectRectangle.Height = rect.Height;
				selectRectangle.Visibility = Visibility.Visible;

				if (ViewModel != null)
				{
					var list = new List<ShellItemViewModel>();
					foreach (var item in ViewModel.VisibleItems)
					{
						var visualShellItem = itemsControl.ItemContainerGenerator.ContainerFromItem(item).FindVisualChild<ShellItemView>();
						if (visualShellItem?.border == null)
							continue;

						var rectItem = new Rect
						{
							X = Canvas.GetLeft(visualShellItem.border),
							Y = Canvas.GetTop(visualShellItem.border),
							Width = visualShellItem.border.ActualWidth,
							Height = visualShellItem.border.ActualHeight,
						};
						if (rect.IntersectsWith(rectItem))
						{
							// Only items that were unselected, or that this band already took,
							// join the list, so items selected before the drag are never
							// deselected by the band.
							if (!item.IsSelected || rectSelectedItems?.Contains(item) == true)
								list.Add(item);
							item.IsSelected = true;
						}
					}

					// Items the band selected earlier but no longer covers are deselected.
					if (rectSelectedItems != null)
						foreach (var item in rectSelectedItems.Except(list))
							item.IsSelected = false;

					rectSelectedItems = list;
				}
			}
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);

			ReleaseMouseCapture();
			rectSelectedItems = null;
			selectRectangle.Visibility = Visibility.Hidden;

			if (ViewModel != null)
				if (!isRectSelecting && !ViewModel.VisibleItems.Any(x => x.IsHovered))
					foreach (var item in ViewModel.VisibleItems)
						item.IsSelected = item.IsFirstSelected = false;
			isRectSelecting = false;

			if (isRightClick)
				ViewModel?.ShowMenu();
		}

		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			base.OnMouseWheel(e);

			Focus();
			Keyboard.Focus(this);

			if (IsPressCtrl)
			{
				e.Handled = true;
				// At scale 1, iFirstIcon is 0 (16) and iFirstImage is 10 (48); the index is
				// clamped to between iFirstIcon and the last entry.
				var iFirstIcon = Array.FindIndex(IconSizes, x => x >= ViewModel.DpiScale * 16);
				var iFirstImage = Array.FindIndex(IconSizes, x => x >= ViewModel.DpiScale * 48);

				var index = Array.FindIndex(IconSizes, x => x == ViewModel.IconSize);
				index += Math.Sign(e.Delta);
				index = Math.Max(iFirstIcon, Math.Min(index, IconSizes.Length - 1));

				if (!ViewModel.IsMainBox)
				{
					// Sizes below the image threshold toggle the mode instead: from 48 (index 10)
					// a wheel-down lands on 9, switches to list view and jumps to 16; from 16 a
					// wheel-up switches back and jumps to 48.
					if (index < iFirstImage)
					{
						ViewModel.IsListView = e.Delta <= 0;
						index = ViewModel.IsListView ? iFirstIcon : iFirstImage;
					}
				}

				ViewModel.IconSize = IconSizes[index];
			}
		}

		protected override void OnDragEnter(DragEventArgs e)
		{
			base.OnDragEnter(e);
			ViewModel.DragEnter(e);
			// The effect chosen by the view model is saved because DragLeave and Drop put it back
			// on their own event args.
			dragDropEffects = e.Effects;
			if (e.Effects != 0)
				ShellDragDrop.DragEnter(this, e, ViewModel.DpiScale);
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			base.OnDragOver(e);
			ViewModel.DragEnter(e);
			dragDropEffects = e.Effects;
			if (e.Effects != 0)
				ShellDragDrop.DragOver(this, e, ViewModel.DpiScale);
		}

		protected override void OnDragLeave(DragEventArgs e)
		{
			base.OnDragLeave(e);
			e.Effects = dragDropEffects;
			if (e.Effects != 0)
				ShellDragDrop.DragLeave(this, e);
		}

		protected override void OnDrop(DragEventArgs e)
		{
			base.OnDrop(e);
			// A reorder inside this view takes precedence; it reports Move and skips
			// ViewModel.Drop.
			if (ViewModel.TryReorderDraggedItems(e.GetPosition(this)))
			{
				e.Effects = DragDropEffects.Move;
				ShellDragDrop.Drop(this, e, ViewModel.DpiScale);
				e.Handled = true;
				return;
			}

			e.Effects = dragDropEffects;
			if (e.Effects != 0)
			{
				ViewModel.Drop(e);
				ShellDragDrop.Drop(this, e, ViewModel.DpiScale);
			}
		}

		protected override void OnQueryContinueDrag(QueryContinueDragEventArgs e)
		{
			base.OnQueryContinueDrag(e);
			if (e.EscapePressed)
			{
				e.Action = DragAction.Cancel;
				e.Handled = true;
			}
		}

		SHDRAGIMAGE CreateDragImage(Point pMouse)
		{
			var selectedBorders = new List<Border>();
			var hiddenItemViews = new List<ShellItemView>();
			var generator = itemsControl.ItemContainerGenerator;
			Console.WriteLine(pMouse);
			foreach (var item in ViewModel.VisibleItems)
			{
				var itemView = generator.ContainerFromItem(item).FindVisualChild<ShellItemView>();
				// Selected items are drawn without their border and background, and all other
				// items are hidden, while the drag image is captured. The loops below restore
				// both. selectedBorders must be non-empty, or Min and Max throw.
				if (item.IsSelected)
				{
					itemView.border.BorderBrush.Opacity = itemView.border.Background.Opacity = 0;
					selectedBorders.Add(itemView.border);
				}
				else
				{
					itemView.Opacity = 0;
					hiddenItemViews.Add(itemView);
				}
			}

			// Union of the selected borders: borders at (10,20) and (100,20), each 80×90, give
			// left 10, top 20, width 170, height 90.
			int left = (int)selectedBorders.Min(x => Canvas.GetLeft(x));
			int top = (int)selectedBorders.Min(x => Canvas.GetTop(x));
			int width = (int)selectedBorders.Max(x => Canvas.GetLeft(x) + x.ActualWidth) - left;
			int height = (int)selectedBorders.Max(x => Canvas.GetTop(x) + x.ActualHeight) - top;
			var dragImage = ShellDragDrop.CreateDragImage(this, new Rect(left, top, width, height), pMouse, ViewModel.DpiScale);

			selectedBorders.ForEach(x => x.BorderBrush.Opacity = x.Background.Opacity = 1);
			hiddenItemViews.ForEach(x => x.Opacity = 1);

			return dragImage;
		}

		/// <summary>
		/// Without modifiers, pressing an unselected item makes it the only selection and the Shift
		/// anchor; pressing a selected item keeps the multi-selection so all of it can be dragged.
		/// Modifier clicks are handled in ItemMouseUp.
		/// </summary>
		void ItemMouseDown(object sender, MouseButtonEventArgs e)
		{
			itemMouseDownPoint = e.GetPosition(this);
			dragAnchorView = sender as ShellItemView;
			if (!IsPressCtrl && !IsPressShift)
			{
				var currentItem = ((ShellItemView)sender).ViewModel;
				isSelectedBeforeMouseDown = currentItem.IsSelected;
				if (!isSelectedBeforeMouseDown)
				{
					foreach (var item in ViewModel.VisibleItems)
						item.IsSelected = item.IsFirstSelected = false;
					currentItem.IsSelected = currentItem.IsFirstSelected = true;
				}
			}
		}

		void ItemMouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
			{
				var pItem = e.GetPosition(this);
				// A drag starts only past the system minimum drag distance, while the anchor item
				// is selected and some selected item is not being renamed.
				if (Math.Abs(pItem.X - itemMouseDownPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
					Math.Abs(pItem.Y - itemMouseDownPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
					if (ViewModel.SelectedItems.Any(x => !x.IsRenaming) && dragAnchorView?.ViewModel?.IsSelected == true)
					{
						var dragAnchorViewBorder = dragAnchorView.border;
						var pMouse = PointToScreen(pItem);
						var ptScreen1 = dragAnchorViewBorder.PointToScreen(new Point(0, 0));
						// offset1 points from the cursor to the anchor border's top-left corner
						// and offset2 to its centre, both in screen coordinates.
						var offset1 = ptScreen1 - pMouse;
						var ptScreen2 = dragAnchorViewBorder.PointToScreen(new Point(dragAnchorViewBorder.ActualWidth / 2, dragAnchorViewBorder.ActualHeight / 2));
						var offset2 = ptScreen2 - pMouse;
						try{ ViewModel.DoDragDrop(this, CreateDragImage(pItem), offset1, offset2);}
						finally{ dragAnchorView = null; }
					}
			}
		}

		async void ItemMouseUp(object sender, MouseButtonEventArgs e)
		{
			dragAnchorView = null;

			var itemView = (ShellItemView)sender;
			var currentItem = itemView.ViewModel;
			var visibleItems = ViewModel.VisibleItems.ToList();

			if (IsPressShift)
			{
				var firstItem = visibleItems.FirstOrDefault(x => x.IsFirstSelected);
				if (firstItem == null)
					currentItem.IsSelected = currentItem.IsFirstSelected = true;
				else
				{
					var index0 = visibleItems.IndexOf(firstItem);
					var index = visibleItems.IndexOf(currentItem);
					// Selects the inclusive range in visible order between anchor and clicked item
					// without clearing others: anchor at 5, click at 2 selects 2 through 5.
					for (int i = Math.Min(index0, index); i <= Math.Max(index0, index); i++)
						visibleItems[i].IsSelected = true;
				}
			}
			else if (IsPressCtrl)
			{
				currentItem.IsSelected = !currentItem.IsSelected;
				// The anchor moves to the item just selected, or is cleared when the toggle leaves
				// nothing selected.
				if (currentItem.IsSelected || visibleItems.All(x => !x.IsSelected))
				{
					foreach (var item in visibleItems)
						item.IsFirstSelected = false;
					if (currentItem.IsSelected)
						currentItem.IsFirstSelected = true;
				}
			}
			else if (currentItem.CanRename && isLeftClick && !isDoubleClick && isSelectedBeforeMouseDown && currentItem.IsHitTestText && ViewModel.SelectedItems.Count() == 1)
			{
				isWaitBeginRename = true;
				await Task.Delay(System.Windows.Forms.SystemInformation.DoubleClickTime);
				if (isWaitBeginRename)
				{
					currentItem.IsRenaming = true;
					itemView.BringItemIntoView();
				}
			}
			else
			{
				// A right click keeps the existing selection and only adds the clicked item, so
				// the menu shown in OnMouseUp applies to all of it.
				if (!isRightClick) 
					foreach (var item in visibleItems)
						item.IsSelected = item.IsFirstSelected = false;
				currentItem.IsSelected = currentItem.IsFirstSelected = true;
			}
		}

		/// <summary>
		/// Hands the new view model references to the items control and to this view.
		/// </summary>
		void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var vm = ViewModel;
			if (vm != null)
			{
				vm.ShellViewControl = itemsControl;
				vm.View = this;
			}
		}
	}
}
