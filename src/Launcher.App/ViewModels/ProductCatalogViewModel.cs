using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Launcher.Core.Product.Services;
using ReactiveUI;

namespace Launcher.App.ViewModels;

/// <summary>
/// The cards of the products that pass the filters and the selected category, and the selection.
/// </summary>
public sealed partial class ProductCatalogViewModel : ObservableObject, IDisposable
{
    private readonly ProductModelManager _modelManager;
    private readonly ProductFiltersViewModel _filters;
    private readonly ProductCategoriesViewModel _categories;
    private readonly ProductLaunchService _launchService;
    private readonly Dictionary<string, (ProductCardViewModel Card, IDisposable Subscription)> _cards = new();
    private readonly Subject<Unit> _changed = new();
    private readonly CompositeDisposable _disposables = [];

    [ObservableProperty] private ProductCardViewModel? _selectedCard;
    [ObservableProperty] private bool _isVisible;

    public ProductCatalogViewModel(
        ProductModelManager modelManager,
        ProductFiltersViewModel filters,
        ProductCategoriesViewModel categories,
        ProductLaunchService launchService)
    {
        _modelManager = modelManager;
        _filters = filters;
        _categories = categories;
        _launchService = launchService;

        Observable.Merge(
                Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                    h => ((INotifyCollectionChanged)modelManager.Items).CollectionChanged += h,
                    h => ((INotifyCollectionChanged)modelManager.Items).CollectionChanged -= h).Select(_ => Unit.Default),
                filters.Filter.Select(_ => Unit.Default),
                categories.Selected.Select(_ => Unit.Default),
                _changed)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => Rebuild())
            .DisposeWith(_disposables);
    }

    public ObservableCollection<ProductCardViewModel> Cards { get; } = [];

    /// <summary>
    /// Fires when any product's state changes, after the cards are rebuilt.
    /// </summary>
    public IObservable<Unit> Changed => _changed;

    [RelayCommand]
    private void ClearSelectedCard() => SelectedCard = null;

    partial void OnSelectedCardChanged(ProductCardViewModel? oldValue, ProductCardViewModel? newValue)
    {
        if (oldValue != null) oldValue.IsSelected = false;
        if (newValue != null) newValue.IsSelected = true;
    }

    private void Rebuild()
    {
        var models = _modelManager.Items.ToList();
        foreach (var code in _cards.Keys.Where(code => models.All(m => m.Code != code)).ToList())
        {
            _cards[code].Subscription.Dispose();
            _cards[code].Card.Dispose();
            _cards.Remove(code);
        }

        foreach (var model in models.Where(m => !_cards.ContainsKey(m.Code)))
        {
            var card = new ProductCardViewModel(model, this, _launchService);
            _cards[model.Code] = (card, card.Changed.Subscribe(_changed.OnNext));
        }

        var visible = models.Select(m => _cards[m.Code].Card)
            .Where(c => _filters.Accepts(c.Model) && c.IsInCategory(_categories.Selected.Value))
            .ToList();
        if (!visible.SequenceEqual(Cards))
        {
            Cards.Clear();
            foreach (var card in visible) Cards.Add(card);
        }

        if (SelectedCard != null && !_cards.ContainsKey(SelectedCard.Code))
        {
            SelectedCard = null;
        }

        IsVisible = Cards.Count > 0;
    }

    public void Dispose()
    {
        _disposables.Dispose();
        foreach (var (card, subscription) in _cards.Values)
        {
            subscription.Dispose();
            card.Dispose();
        }
    }
}
