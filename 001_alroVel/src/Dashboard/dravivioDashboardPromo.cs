/*
 * View model for one dashboard promo, where every property except Id raises a change notification
 * through Set. Id, TypeStr, Created and ActiveTo carry XmlAttribute, while Type and TitleVisible
 * are computed on read and marked XmlIgnore.
 */
using System;
using System.Xml.Serialization;

using alroVel;

namespace alroVel.Dashboard
{
    public class dravivioDashboardPromo : dravivioPropertyChangeNotificator
    {
        #region private

        string _typeStr;
        string _title;
        DateTime _created;
        DateTime _activeTo;
        string _imgUrl;
        string _link;
        string _actionvalue;

        #endregion //private

        #region public

        [XmlAttribute]
        public int Id { get; set; }
        [XmlAttribute]
        public string TypeStr { get => _typeStr; set => Set(ref _typeStr, value); }
        [XmlIgnore]
        public dravivioDashboardPromoType Type
        {
            // Parsed case-insensitively on every read; a null or unmatched TypeStr gives Unknown,
            // so only the raw string is stored and the enum is never cached.
            get =>
                Enum.TryParse(_typeStr, true, out dravivioDashboardPromoType type) ?
                type : dravivioDashboardPromoType.Unknown;
        }
        public string Title { get => _title; set => Set(ref _title, value); }
        [XmlAttribute]
        public DateTime Created { get => _created; set => Set(ref _created, value); }
        [XmlAttribute]
        public DateTime ActiveTo { get => _activeTo; set => Set(ref _activeTo, value); }
        public string ImgUrl { get => _imgUrl; set => Set(ref _imgUrl, value.EmptyToNull()); }
        public string Link { get => _link; set => Set(ref _link, value.EmptyToNull()); }
        public string ActionValue { get => _actionvalue; set => Set(ref _actionvalue, value); }
        #endregion //public

        [XmlIgnore]
        public bool TitleVisible { get => !string.IsNullOrEmpty(this.Title); }
    }

}
