/*
 * Lets the user edit one Modbus server source. The constructor decodes an existing SourceDto, or
 * starts from a blank model, into bindable fields and the Points collection. Save re-encodes those
 * fields and sends an upsert over IPC, raising Saved only when the reply is Ok. The add, edit and
 * remove commands open dialogs, check that point IDs are non-empty and unique, and change Points.
 * Each change to Points and each change of CurrentPage runs RefreshPagination, which rebuilds
 * PaginatedPoints using the sort stored by SortPoints and the current page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Wpf.Ui.Controls;
using Norrelio.Services;
using Norrelio.Services.Ipc;
using Norrelio.Views;
using ElviZo.Contracts.Ipc;
using ElviZo.Contracts.Sources;
using ElviZo.Contracts.Sources.Modbus;

namespace Norrelio.ViewModels;

public partial class ModbusServerSourceEditorViewModel : ObservableObject, ISourceEditorViewModel
{
    private readonly IIpcClient _ipcClient;
    private readonly SourceDto? _originalSource;
    /// <summary>
    /// Settings decoded from the source that this editor does not expose; they are handed back
    /// unchanged in the model built by Save.
    /// </summary>
    private readonly Dictionary<string, string>? _extraSettings;

    [ObservableProperty]
    private string _name;

    [ObservableProperty]
    private bool _enabled;

    [ObservableProperty]
    private int _port;

    [ObservableProperty]
    private int _unitId;

    [ObservableProperty]
    private string _notes;

    [ObservableProperty]
    private bool _isSaving;

    [ObservableProperty]
    private int _currentPage = 1;

    [ObservableProperty]
    private int _pageSize = 10;

    [ObservableProperty]
    private int _totalPages = 1;

    [ObservableProperty]
    private int _totalItems = 0;

    [ObservableProperty]
    private bool _hasPreviousPage;

    [ObservableProperty]
    private bool _hasNextPage;

    public string SourceType => "norrelio.plugin.modbusserver";

    public ObservableCollection<ModbusPointDto> Points { get; } = new();

    public ObservableCollection<ModbusPointDto> PaginatedPoints { get; } = new();

    public string? SortColumn { get; set; }
    public ListSortDirection? SortDirection { get; set; }

    public event Action? Saved;
    public event Action? Cancelled;

    public ModbusServerSourceEditorViewModel(IIpcClient ipc, SourceDto? source)
    {
        _ipcClient = ipc;
        _originalSource = source;

        var editor = source != null 
            ? ModbusServerSettingsCodec.ToEditorModel(source) 
            : new ModbusSourceEditorModel();

        _name = editor.Name;
        _enabled = editor.Enabled;
        // A port of zero or below, as on a blank model, falls back to 502.
        _port = editor.Port > 0 ? editor.Port : 502;
        _unitId = editor.UnitId;
        _notes = editor.Notes ?? "";
        _extraSettings = editor.ExtraSettings;

        foreach (var p in editor.Points)
            Points.Add(p);

        // The handler is attached after the initial fill, so loading does not refresh once per
        // point; a single explicit refresh follows.
        Points.CollectionChanged += (_, _) => RefreshPagination();
        RefreshPagination();
    }

    [RelayCommand]
    private async Task Save()
    {
        if (_ipcClient == null) return;
        IsSaving = true;
        try
        {
            // Reusing the original Id makes the upsert target the same source, while a new source
            // gets a fresh Guid. The host is always sent as 0.0.0.0.
            var model = new ModbusSourceEditorModel
            {
                Id = _originalSource?.Id ?? Guid.NewGuid(),
                Name = Name,
                Enabled = Enabled,
                HostOrUrl = "0.0.0.0",
                Port = Port,
                UnitId = UnitId,
                Notes = Notes,
                Points = Points.ToList(),
                ExtraSettings = _extraSettings
            };

            var dto = ModbusServerSettingsCodec.ToSourceDto(model, null);
            var resp = await _ipcClient.SendAsync(new IpcRequestEnvelope
            {
                Command = IpcCommand.UpsertSource,
                Payload = new UpsertSourceRequest { Source = dto },
                ClientId = "Norrelio.GUI"
            });

            // On a non-Ok reply the editor stays open and Saved is not raised.
            if (resp.Code == IpcResultCode.Ok)
                Saved?.Invoke();
            else
                await DialogService.ShowAlertAsync("Save Failed", resp.ErrorMessage ?? "Unknown error.");
        }
        catch (Exception ex)
        {
            await DialogService.ShowAlertAsync("Error", ex.Message);
        }
        finally
        {
            // Runs after success, failure or an exception, so the saving flag never stays set.
            IsSaving = false;
        }
    }

    [RelayCommand]
    private void Cancel() => Cancelled?.Invoke();

    [RelayCommand]
    private async Task AddPoint()
    {
        var vm = new ModbusPointEditViewModel(null);
        var view = new Views.ModbusPointEditDialog(vm);
        
        var dialog = new ContentDialog
        {
            Title = "Add Modbus Register",
            Content = view,
            PrimaryButtonText = "Save",
            CloseButtonText = "Cancel",
            DialogWidth = 500,
            DialogMaxWidth = 600
        };

        var result = await DialogService.ShowCustomDialogAsync(dialog);
        if (result == ContentDialogResult.Primary)
        {
            if (string.IsNullOrWhiteSpace(vm.Id))
            {
                await DialogService.ShowAlertAsync("Validation Error", "Point ID is required.");
                return;
            }

            // IDs are compared with ordinal, case-sensitive string equality, so "R1" and "r1"
            // count as different.
            if (Points.Any(p => p.Id == vm.Id))
            {
                await DialogService.ShowAlertAsync("Validation Error", $"A register with ID '{vm.Id}' already exists.");
                return;
            }

            Points.Add(vm.GetPoint());
            // Points.Add has already refreshed TotalPages, so this jumps to the page holding the
            // new point when no sort is active. For example, adding an 11th point gives 2 pages
            // and moves to page 2.
            CurrentPage = TotalPages;
        }
    }

    [RelayCommand]
    private async Task RemovePoint(ModbusPointDto point)
    {
        var result = await DialogService.ShowConfirmationAsync(
            "Confirm Delete",
            $"Are you sure you want to delete register '{point.Name}'?",
            "Yes",
            "No");

        if (result == ContentDialogResult.Primary)
        {
            Points.Remove(point);
        }
    }

    [RelayCommand]
    private async Task EditPoint(ModbusPointDto point)
    {
        var vm = new ModbusPointEditViewModel(point);
        var view = new Views.ModbusPointEditDialog(vm);

        var dialog = new ContentDialog
        {
            Title = "Edit Modbus Register",
            Content = view,
            PrimaryButtonText = "Save",
            CloseButtonText = "Cancel",
            DialogWidth = 500,
            DialogMaxWidth = 600
        };

        var result = await DialogService.ShowCustomDialogAsync(dialog);
        if (result == ContentDialogResult.Primary)
        {
            if (string.IsNullOrWhiteSpace(vm.Id))
            {
                await DialogService.ShowAlertAsync("Validation Error", "Point ID is required.");
                return;
            }

            // The point's own current ID is excluded from the check, so saving without renaming
            // passes.
            if (vm.Id != point.Id && Points.Any(p => p.Id == vm.Id))
            {
                await DialogService.ShowAlertAsync("Validation Error", $"A register with ID '{vm.Id}' already exists.");
                return;
            }

            var updated = vm.GetPoint();
            // The new point replaces the original at the same index, which raises a Replace change
            // and refreshes the page. If the original is no longer in Points, the edit is dropped.
            var idx = Points.IndexOf(point);
            if (idx >= 0)
            {
                Points[idx] = updated;
            }
        }
    }

    /// <summary>
    /// The generated property setter calls this only when CurrentPage actually changes value.
    /// </summary>
    partial void OnCurrentPageChanged(int value) => RefreshPagination();

    private void RefreshPagination()
    {
        TotalItems = Points.Count;
        // For example, 23 items with a page size of 10 gives 2.3, rounded up to 3 pages. Zero
        // items gives 0 pages, which the next line raises to 1.
        TotalPages = (int)Math.Ceiling((double)TotalItems / PageSize);
        if (TotalPages < 1) TotalPages = 1;

        if (CurrentPage > TotalPages)
        {
            // Setting CurrentPage here re-enters this method through OnCurrentPageChanged. That
            // inner call rebuilds the page, and then this call continues and rebuilds it again
            // with the same values.
            CurrentPage = TotalPages;
        }
        else if (CurrentPage < 1)
        {
            CurrentPage = 1;
        }

        HasPreviousPage = CurrentPage > 1;
        HasNextPage = CurrentPage < TotalPages;

        PaginatedPoints.Clear();
        IEnumerable<ModbusPointDto> query = Points;

        // Sorting applies only when both a column and a direction are set; otherwise points keep
        // their insertion order.
        if (!string.IsNullOrEmpty(SortColumn) && SortDirection.HasValue)
        {
            query = SortDirection == ListSortDirection.Ascending
                ? query.OrderBy(p => GetPropertyValue(p, SortColumn))
                : query.OrderByDescending(p => GetPropertyValue(p, SortColumn));
        }

        // For example, on page 3 with a size of 10, points 21 to 30 of the sorted sequence are
        // shown.
        var paginated = query.Skip((CurrentPage - 1) * PageSize).Take(PageSize);
        foreach (var p in paginated)
        {
            PaginatedPoints.Add(p);
        }
    }

    [RelayCommand]
    private void NextPage()
    {
        // Bounded so repeated clicks cannot move past the last page.
        if (CurrentPage < TotalPages) CurrentPage++;
    }

    [RelayCommand]
    private void PreviousPage()
    {
        if (CurrentPage > 1) CurrentPage--;
    }

    [RelayCommand]
    private void FirstPage() => CurrentPage = 1;

    [RelayCommand]
    private void LastPage() => CurrentPage = TotalPages;

    /// <summary>
    /// The stored column and direction stay in effect for every later refresh, including those
    /// caused by adding or removing points.
    /// </summary>
    public void SortPoints(string column, ListSortDirection direction)
    {
        SortColumn = column;
        SortDirection = direction;
        RefreshPagination();
    }

    /// <summary>
    /// Column names are matched case-insensitively. Unknown names return an empty string for every
    /// point, so OrderBy, being stable, leaves the order unchanged.
    /// </summary>
    private object GetPropertyValue(ModbusPointDto point, string propertyName)
    {
        if (string.IsNullOrEmpty(propertyName)) return string.Empty;

        return propertyName.ToLowerInvariant() switch
        {
            "name" => point.Name ?? string.Empty,
            "category" => point.Category ?? string.Empty,
            "notes" => point.Notes ?? string.Empty,
            "area" => point.Area,
            "address" => point.Address,
            "valuetype" => point.ValueType?.ToString() ?? string.Empty,
            _ => string.Empty
        };
    }
}
