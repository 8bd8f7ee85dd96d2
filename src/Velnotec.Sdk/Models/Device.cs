/*
 * Holds one device's state as an observable model: the CommunityToolkit source generator turns
 * each [ObservableProperty] field into a public property that raises change notifications.
 * Equality between devices rests on Id alone.
 */
using System;
using System.CodeDom.Compiler;
using CommunityToolkit.Mvvm.ComponentModel;
using Velnotec.Sdk.Enums;
using Velnotec.Sdk.Interfaces;

namespace Velnotec.Sdk.Models
{
    public partial class Device : ObservableObject, IIdentifiable, INameable, IEquatable<Device>
    {
        /// <summary>
        /// Changes to Name and CustomName also raise a change for DisplayName, because DisplayName
        /// is computed and has no notification of its own.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(DisplayName))]
        private string name;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(DisplayName))]
        private string customName;

        [ObservableProperty]
        private DeviceStatus lastStatus;

        [ObservableProperty]
        private DateTimeOffset lastUpdate;

        [ObservableProperty]
        private DateTimeOffset firstUpdate;

        [ObservableProperty]
        private OnlineStatus onlineStatus;

        [ObservableProperty]
        private Capabilities capabilities;

        [ObservableProperty] private VisibleSwipeDirection swipeDrawerPosition = VisibleSwipeDirection.None;
        [ObservableProperty] private DateTimeOffset lastOnline;
        [ObservableProperty] private TimeSpan idleDetectionDuration = TimeSpan.FromSeconds(60);
        [ObservableProperty] private DateTimeOffset snoozeEndTimeUtc;

        public Guid Id { get; set; }
        public Guid OwnerUserId { get; set; }

        /// <summary>
        /// A non-empty CustomName wins. For example, Name "Pump" with CustomName "" gives "Pump".
        /// </summary>
        public string DisplayName => !string.IsNullOrEmpty(CustomName) ? CustomName : Name;

        public string ConnectionId { get; set; }

        public bool Equals(Device other)
        {
            // A null argument is compared as Guid.Empty.
            return this.Id == (other?.Id ?? Guid.Empty);
        }
        
        /// <summary>
        /// Exposes the protected OnPropertyChanged so outside code can raise notifications by
        /// property name.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }
    }
}
