/*
 * Builds the customer-bills page in code as a four-row grid: a customer search card with a hidden
 * dropdown list, a from/to date card with a load button, the bill list bound to InventoryItems,
 * and a totals footer with a print button. Named controls are registered in the page's name scope
 * and kept in fields so the page's handlers can reach them.
 */
#pragma warning disable
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace solver.mandi.app.ui.Pages;

public partial class InventoryPage : global::Microsoft.Maui.Controls.ContentPage
{
	private Entry accountEntry;
	private Frame accountDropdown;
	private CollectionView accountListView;
	private DatePicker fromDatePicker;
	private DatePicker toDatePicker;
	private CollectionView inventoryList;
	private Label totalNugLabel;
	private Label totalWeightLabel;
	private Label totalExpLabel;
	private Label totalNetAmtLabel;

	/// <summary>
	/// Must run before any handler touches these fields. A key missing from both page and app
	/// resources throws, and a value of the wrong type fails its cast.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(accountEntry))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(accountDropdown))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(accountListView))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(fromDatePicker))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(toDatePicker))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(inventoryList))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(totalNugLabel))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(totalWeightLabel))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(totalExpLabel))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(totalNetAmtLabel))]
	private void InitializeComponent()
	{
		object Resource(string key) =>
			Resources.TryGetValue(key, out var value) ? value : Application.Current!.Resources[key];

		INameScope namescope = NameScope.GetNameScope(this) ?? new NameScope();
		NameScope.SetNameScope(this, namescope);

		var accountEntry = new Entry();
		var accountDropdown = new Frame();
		var accountListView = new CollectionView();
		var fromDatePicker = new DatePicker();
		var toDatePicker = new DatePicker();
		var inventoryList = new CollectionView();
		var totalNugLabel = new Label();
		var totalWeightLabel = new Label();
		var totalExpLabel = new Label();
		var totalNetAmtLabel = new Label();

		void Register(string name, Element element)
		{
			namescope.RegisterName(name, element);
			if (element.StyleId is null)
			{
				element.StyleId = name;
			}
		}

		Register("accountEntry", accountEntry);
		Register("accountDropdown", accountDropdown);
		Register("accountListView", accountListView);
		Register("fromDatePicker", fromDatePicker);
		Register("toDatePicker", toDatePicker);
		Register("inventoryList", inventoryList);
		Register("totalNugLabel", totalNugLabel);
		Register("totalWeightLabel", totalWeightLabel);
		Register("totalExpLabel", totalExpLabel);
		Register("totalNetAmtLabel", totalNetAmtLabel);

		this.accountEntry = accountEntry;
		this.accountDropdown = accountDropdown;
		this.accountListView = accountListView;
		this.fromDatePicker = fromDatePicker;
		this.toDatePicker = toDatePicker;
		this.inventoryList = inventoryList;
		this.totalNugLabel = totalNugLabel;
		this.totalWeightLabel = totalWeightLabel;
		this.totalExpLabel = totalExpLabel;
		this.totalNetAmtLabel = totalNetAmtLabel;

		Title = "Customer Bills";
		BackgroundColor = (Color)Resource("Surface");

		var grid = new Grid
		{
			RowDefinitions = new RowDefinitionCollection(
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Star),
				new RowDefinition(GridLength.Auto)),
		};

		// Customer search
		accountEntry.Placeholder = "Type customer name to search...";
		accountEntry.Style = (Style)Resource("FormEntry");
		accountEntry.TextChanged += OnAccountTextChanged;
		accountEntry.Focused += OnAccountFocused;
		accountEntry.Unfocused += OnAccountUnfocused;

		accountListView.SelectionMode = SelectionMode.None;
		accountListView.HeightRequest = 200;
		accountListView.ItemTemplate = CreateAccountItemTemplate();

		accountDropdown.IsVisible = false;
		accountDropdown.Padding = new Thickness(4);
		accountDropdown.CornerRadius = 8f;
		accountDropdown.BorderColor = (Color)Resource("Gray300");
		accountDropdown.BackgroundColor = Colors.White;
		accountDropdown.HasShadow = false;
		accountDropdown.Margin = new Thickness(0, -2, 0, 0);
		accountDropdown.Content = accountListView;

		var customerCard = new Frame
		{
			Style = (Style)Resource("Card"),
			Margin = new Thickness(8, 8, 8, 4),
			Content = new VerticalStackLayout
			{
				Spacing = 8,
				Children =
				{
					new Label { Text = "Select Customer", Style = (Style)Resource("LabelLarge") },
					accountEntry,
					accountDropdown,
				},
			},
		};
		Grid.SetRow(customerCard, 0);
		grid.Children.Add(customerCard);

		// Date range
		fromDatePicker.Format = "dd-MM-yyyy";
		fromDatePicker.Style = (Style)Resource("FormPicker");
		toDatePicker.Format = "dd-MM-yyyy";
		toDatePicker.Style = (Style)Resource("FormPicker");

		var fromStack = new VerticalStackLayout
		{
			Spacing = 4,
			Children =
			{
				new Label { Text = "From", Style = (Style)Resource("BodySmall") },
				fromDatePicker,
			},
		};
		Grid.SetColumn(fromStack, 0);

		var toStack = new VerticalStackLayout
		{
			Spacing = 4,
			Children =
			{
				new Label { Text = "To", Style = (Style)Resource("BodySmall") },
				toDatePicker,
			},
		};
		Grid.SetColumn(toStack, 1);

		var dateGrid = new Grid
		{
			ColumnDefinitions = new ColumnDefinitionCollection(
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(GridLength.Star)),
			ColumnSpacing = 12,
		};
		dateGrid.Children.Add(fromStack);
		dateGrid.Children.Add(toStack);

		var loadButton = new Button { Text = "Load Bills", Style = (Style)Resource("PrimaryButton") };
		loadButton.Clicked += OnLoadClicked;

		var dateCard = new Frame
		{
			Style = (Style)Resource("Card"),
			Margin = new Thickness(8, 4, 8, 4),
			Content = new VerticalStackLayout
			{
				Spacing = 10,
				Children =
				{
					new Label { Text = "Date Range", Style = (Style)Resource("LabelLarge") },
					dateGrid,
					loadButton,
				},
			},
		};
		Grid.SetRow(dateCard, 1);
		grid.Children.Add(dateCard);

		// Bills list
		Grid.SetRow(inventoryList, 2);
		inventoryList.SetBinding(ItemsView.ItemsSourceProperty, "InventoryItems");
		inventoryList.SelectionMode = SelectionMode.None;
		inventoryList.Margin = new Thickness(8, 4);
		inventoryList.ItemTemplate = new DataTemplate(() =>
		{
			var itemGrid = new Grid
			{
				ColumnDefinitions = new ColumnDefinitionCollection(
					new ColumnDefinition(GridLength.Star),
					new ColumnDefinition(GridLength.Star),
					new ColumnDefinition(GridLength.Star),
					new ColumnDefinition(GridLength.Star)),
				ColumnSpacing = 8,
			};

			VerticalStackLayout Column(int column, string caption, string valueStyle, string path, string format)
			{
				var stack = new VerticalStackLayout
				{
					Spacing = 2,
					HorizontalOptions = LayoutOptions.Center,
					Children =
					{
						new Label { Text = caption, Style = (Style)Resource("BodySmall"), HorizontalTextAlignment = TextAlignment.Center },
						new Label { Style = (Style)Resource(valueStyle), HorizontalTextAlignment = TextAlignment.Center },
					},
				};
				((Label)stack.Children[1]).SetBinding(Label.TextProperty, path, stringFormat: format);
				Grid.SetColumn(stack, column);
				return stack;
			}

			itemGrid.Children.Add(Column(0, "Nug", "TitleSmall", "Nug", "{0}"));
			itemGrid.Children.Add(Column(1, "Kg", "TitleSmall", "Kg", "{0:N2}"));
			itemGrid.Children.Add(Column(2, "Exp", "TitleSmall", "Exp", "{0:N2}"));
			var netColumn = Column(3, "Net Amt", "TitleMedium", "NetAmount", "{0:N2}");
			((Label)netColumn.Children[1]).TextColor = (Color)Resource("Primary");
			itemGrid.Children.Add(netColumn);

			return new Frame
			{
				Style = (Style)Resource("Card"),
				Margin = new Thickness(8, 4, 8, 4),
				Content = itemGrid,
			};
		});
		grid.Children.Add(inventoryList);

		// Totals footer
		VerticalStackLayout TotalColumn(int column, string caption, Label valueLabel, string valueStyle, string value)
		{
			valueLabel.Text = value;
			valueLabel.Style = (Style)Resource(valueStyle);
			valueLabel.HorizontalTextAlignment = TextAlignment.Center;
			var stack = new VerticalStackLayout
			{
				Spacing = 2,
				HorizontalOptions = LayoutOptions.Center,
				Children =
				{
					new Label { Text = caption, Style = (Style)Resource("BodySmall"), HorizontalTextAlignment = TextAlignment.Center },
					valueLabel,
				},
			};
			Grid.SetColumn(stack, column);
			return stack;
		}

		var totalsGrid = new Grid
		{
			ColumnDefinitions = new ColumnDefinitionCollection(
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(GridLength.Star)),
			ColumnSpacing = 8,
		};
		totalsGrid.Children.Add(TotalColumn(0, "Nug", totalNugLabel, "TitleSmall", "0"));
		totalsGrid.Children.Add(TotalColumn(1, "Kg", totalWeightLabel, "TitleSmall", "0.00"));
		totalsGrid.Children.Add(TotalColumn(2, "Exp", totalExpLabel, "TitleSmall", "0.00"));
		totalNetAmtLabel.TextColor = (Color)Resource("Primary");
		totalsGrid.Children.Add(TotalColumn(3, "Net Amt", totalNetAmtLabel, "TitleMedium", "0.00"));

		var printButton = new Button
		{
			Text = "Print Bills",
			Style = (Style)Resource("AccentButton"),
			Margin = new Thickness(8, 0, 8, 8),
		};
		printButton.Clicked += OnPrintClicked;

		var footer = new VerticalStackLayout
		{
			Spacing = 0,
			Children =
			{
				new Frame
				{
					Style = (Style)Resource("Card"),
					Margin = new Thickness(8, 4, 8, 4),
					Content = totalsGrid,
				},
				printButton,
			},
		};
		Grid.SetRow(footer, 3);
		grid.Children.Add(footer);

		Content = grid;
	}
}
