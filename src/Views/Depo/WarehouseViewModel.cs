/*
 * Wraps a warehouse record with its filled slots and an expand/collapse flag so it can be shown as
 * a bindable, collapsible list entry. Setting IsExpanded raises change notifications for itself
 * and for the three values derived from it. This lets bound slot panels, the arrow glyph and the
 * empty-state message update together.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Depo_ve_Üretim_Takip.Models;

namespace Depo_ve_Üretim_Takip.Views.Depo
{
    public class WarehouseViewModel : Warehouse, INotifyPropertyChanged
    {
        public List<SlotDisplayItem> FilledSlots { get; set; } = new List<SlotDisplayItem>();

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get => _isExpanded;
            // Every set raises all four notifications, even when the new value equals the old one.
            set
            {
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
                OnPropertyChanged(nameof(SlotPanelVisibility));
                OnPropertyChanged(nameof(ArrowIcon));
                OnPropertyChanged(nameof(EmptyMessageVisibility));
            }
        }

        public Visibility SlotPanelVisibility => IsExpanded ? Visibility.Visible : Visibility.Collapsed;
        
        /// <summary>
        /// Visible only when expanded with zero slots; a collapsed warehouse shows neither panel
        /// nor message. Replacing FilledSlots raises no notification, so this is only re-read when
        /// IsExpanded is set.
        /// </summary>
        public Visibility EmptyMessageVisibility => IsExpanded && FilledSlotCount == 0 ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Returns one of two icon-font glyph strings depending on IsExpanded.
        /// </summary>
        public string ArrowIcon => IsExpanded ? "\uE70E" : "\uE70D";

        public int FilledSlotCount => FilledSlots.Count;
    }
}
