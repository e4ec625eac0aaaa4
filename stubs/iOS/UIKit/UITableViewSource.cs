// Stand-in for UIKit's table view protocols (iOS, Xamarin model classes): UITableViewDataSource, UITableViewDelegate and UITableViewSource, which is both.
using System;
using Foundation;

namespace UIKit
{
	// what a table asks its data source and tells its delegate; the three classes below answer them
	internal interface host_table_data
	{
		nint NumberOfSections (UITableView tableView);
		nint RowsInSection (UITableView tableView, nint section);
		UITableViewCell GetCell (UITableView tableView, NSIndexPath indexPath);
		string TitleForHeader (UITableView tableView, nint section);
	}

	internal interface host_table_delegate
	{
		nfloat GetHeightForRow (UITableView tableView, NSIndexPath indexPath);
		void RowSelected (UITableView tableView, NSIndexPath indexPath);
		void WillDisplay (UITableView tableView, UITableViewCell cell, NSIndexPath indexPath);
		void WillDisplayHeaderView (UITableView tableView, UIView headerView, nint section);
		void Scrolled (UIScrollView scrollView);
	}

	public abstract partial class UITableViewDataSource : NSObject, host_table_data
	{
		public virtual nint NumberOfSections (UITableView tableView) { return 1; }
		public abstract nint RowsInSection (UITableView tableView, nint section);
		public abstract UITableViewCell GetCell (UITableView tableView, NSIndexPath indexPath);
		public virtual string TitleForHeader (UITableView tableView, nint section) { return null; }
	}

	public partial class UITableViewDelegate : NSObject, host_table_delegate
	{
		public virtual nfloat GetHeightForRow (UITableView tableView, NSIndexPath indexPath) { return tableView.RowHeight; }
		public virtual void RowSelected (UITableView tableView, NSIndexPath indexPath) { }
		public virtual void WillDisplay (UITableView tableView, UITableViewCell cell, NSIndexPath indexPath) { }
		public virtual void WillDisplayHeaderView (UITableView tableView, UIView headerView, nint section) { }
		public virtual void Scrolled (UIScrollView scrollView) { }
	}

	public abstract partial class UITableViewSource : NSObject, host_table_data, host_table_delegate
	{
		public virtual nint NumberOfSections (UITableView tableView) { return 1; }
		public abstract nint RowsInSection (UITableView tableView, nint section);
		public abstract UITableViewCell GetCell (UITableView tableView, NSIndexPath indexPath);
		public virtual string TitleForHeader (UITableView tableView, nint section) { return null; }
		public virtual nfloat GetHeightForRow (UITableView tableView, NSIndexPath indexPath) { return tableView.RowHeight; }
		public virtual void RowSelected (UITableView tableView, NSIndexPath indexPath) { }
		public virtual void WillDisplay (UITableView tableView, UITableViewCell cell, NSIndexPath indexPath) { }
		public virtual void WillDisplayHeaderView (UITableView tableView, UIView headerView, nint section) { }
		public virtual void Scrolled (UIScrollView scrollView) { }
	}
}
