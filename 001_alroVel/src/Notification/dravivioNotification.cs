/*
 * A server notification with local read tracking. IsRead mirrors the server flag, IsReadLocal
 * records a read not yet confirmed, and IsReadAny is recomputed whenever either changes. Identity
 * is the pair of Id and TypeId, held in the dravivioNotificationUniqueId struct at the end of this
 * file. The list uses that pair to match downloaded items against stored ones.
 */
using System;
using System.Xml.Serialization;

using alroVel;
using alroVel.Synchronization;

namespace alroVel.Notification
{
    public class dravivioNotification : dravivioStorableObject
    {
        #region private

        string _title;
        string _text;
        DateTime _created;
        DateTime _activeTo;
        bool _isRead;
        
        /// <summary>
        /// Stored as an XML attribute, yet marked false for synchronization.
        /// </summary>
        bool _isReadLocal;

        bool _isReadAny;
        /// <summary>
        /// Set only through ResetIsReadAny and left out of XML, since it is recomputed from the two
        /// stored flags.
        /// </summary>
        [XmlIgnore]
        public bool IsReadAny
        {
            get => _isReadAny;
            private set => Set(ref _isReadAny, value);
        }

        string _value;
        string _webUrl;
        string _logoUrl;

        #endregion //private

        #region public

        [XmlAttribute]
        [dravivioSynchronizationMark(false)]
        public int Id { get; set; }
        [XmlAttribute]
        [dravivioSynchronizationMark(false)]
        public int TypeId { get; set; }

        [XmlIgnore]
        [dravivioSynchronizationMark(false)]
        public dravivioNotificationType Type
        {
            // A plain cast with no range check, so an unknown TypeId yields an enum value without
            // a name.
            get => (dravivioNotificationType)TypeId;
            set => TypeId = (int)value;
        }

        [XmlIgnore]
        public dravivioNotificationUniqueId UniqueId => new dravivioNotificationUniqueId(Id, TypeId);

        public string Title { get => _title; set => Set(ref _title, value); }
        public string Text { get => _text; set => Set(ref _text, value); }

        [XmlAttribute]
        public DateTime Created { get => _created; set => Set(ref _created, value); }
        [XmlAttribute]
        public DateTime ActiveTo { get => _activeTo; set => Set(ref _activeTo, value); }

        [XmlAttribute]
        public bool IsRead
        {
            get => _isRead; set {
                // Nothing else happens when Set reports no change. Example: with IsReadLocal true,
                // IsRead going from false to true makes IsReadLocal false while IsReadAny stays
                // true.
                if (!Set(ref _isRead, value))
                    return;

                if (this._isRead)
                    IsReadLocal = false;

                ResetIsReadAny();
            }
        }

        [XmlAttribute]
        [dravivioSynchronizationMark(false)]
        public bool IsReadLocal
        {
            get => _isReadLocal; set {
                if (!Set(ref _isReadLocal, value))
                    return;

                ResetIsReadAny();
            }
        }

        public string Value { get => _value; set => Set(ref _value, value); }
        public string WebUrl { get => _webUrl; set => Set(ref _webUrl, value.EmptyToNull(), nameof(WebUrl)); }
        public string LogoUrl { get => _logoUrl; set => Set(ref _logoUrl, value.EmptyToNull(), nameof(LogoUrl)); }

        public bool ShouldSynchronizeSelf()
        {
            // True only when IsReadLocal is true and IsRead is false, that is, a read still to be
            // sent to the server.
            return IsReadLocal && !this.IsRead;
        }

        #endregion //public

        public bool UniqueIdEquals(dravivioNotification other)
        {
            // The struct's value equality compares both fields; other must not be null.
            return object.Equals(this.UniqueId, other.UniqueId);
        }

        /// <summary>
        /// Copies another instance's values into this one through UpdateFromObject, keeping this
        /// object in the list.
        /// </summary>
        public void Update(dravivioNotification n)
        {
            this.UpdateFromObject(n);
        }

        private void ResetIsReadAny()
        {
            IsReadAny = IsRead || IsReadLocal;
        }
    }

    public struct dravivioNotificationUniqueId
    {
        [XmlAttribute]
        public int Id;

        [XmlAttribute]
        public int TypeId;

        public dravivioNotificationUniqueId(int id, int typeId)
        {
            Id = id;
            TypeId = typeId;
        }
    }

}
