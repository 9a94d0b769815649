/*
 * Edits the logged-in user's profile. DoLoad copies the user's values into local fields and
 * snapshots an edit fingerprint. Setters validate input, and weight and height are converted
 * between the user's unit system and metric storage. On unload, or on the exit message, Save maps
 * this view model onto the user with AutoMapper and saves the user only when the fingerprint shows
 * a change. Changing the avatar loads the chosen image and pushes it into the URL cache.
 */
using Sydenor.Translations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Windows;
using AutoMapper;
using Caliburn.Micro;
using alroVel;
using alroVel.Cache;
using alroVel.Synchronization;
using alroVel.User;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.User;
using EvriNia.Container;


namespace EvriNia.Settings
{
    public class UserAccountViewModel : SubscribedViewModelBase, Caliburn.Micro.IHandle<OnExitMessage>
    {
        // Model
        private readonly dravivioUsersManager _usersManager;
        /// <summary>
        /// Receives the new avatar image under the user's avatar URL, so views of that URL show the
        /// new picture.
        /// </summary>
        private readonly dravivioURLCache _urlCache;
        private readonly DialogService _dialogService;
        private readonly dravivioUser _user;

        // View variables
        private dravivioUser.dravivioUserUnitSystem _unitSystem;
        private string _firstName;
        private string _lastName;
        private string _countryCode;

        /// <summary>
        /// Local copies are edited freely; Save maps them back onto _user.
        /// </summary>
        private DateTime _birthDate;
        private float _weightGui;
        private int _heightGui;
        /// <summary>
        /// Public field backing FTP. DoLoad writes it directly, bypassing the 50–500 check.
        /// </summary>
        public int _ftp;

        private OrderedDictionary _genderOptions;
        private dravivioUser.dravivioUserGender _gender;
        private dravivioEditFingerPrint _editFingerPrint;

        /// <summary>
        /// Created inline with a new UserExcludedViewModel, not taken from the constructor.
        /// </summary>
        public UserExcludedViewModel UserExcluded { get; } = new UserExcludedViewModel();

        /// <summary>
        /// Fills only the gender options; profile values are loaded later in DoLoad.
        /// </summary>
        public UserAccountViewModel(dravivioUsersManager usersManager, dravivioURLCache urlCache, DialogService dialogService, ResendVerificationEmailViewModel resendVerificationEmail)
        {
            _usersManager = usersManager;
            _urlCache = urlCache;
            _dialogService = dialogService;
            _user = usersManager.LoggedUser;
            ResendVerificationEmail = resendVerificationEmail;

            _genderOptions = new OrderedDictionary(2);
            _genderOptions.Add(dravivioUser.dravivioUserGender.Male, Resources.txtGenderMale);
            _genderOptions.Add(dravivioUser.dravivioUserGender.Female, Resources.txtGenderFemale);
        }

#region Binding
        public ResendVerificationEmailViewModel ResendVerificationEmail { get; }

        public string AvatarURL { get { return _user.AvatarURL; } }

        public string UserName { get { return _user.UserName; } }
        
        public string FirstName
        {
            get { return _firstName; }
            set
            {
                // The name is trimmed first, so the mandatory and 50-character checks apply to the
                // trimmed text.
                value = Validations.Trim(value);
                Validations.CheckMandatory(value);
                Validations.CheckMaxLength(value, 50);
                _firstName = value;
                NotifyOfPropertyChange("FirstName");
            }
        }
        public string LastName
        {
            get { return _lastName; }
            set
            {
                value = Validations.Trim(value);
                Validations.CheckMandatory(value);
                Validations.CheckMaxLength(value, 50);
                _lastName = value;
                NotifyOfPropertyChange("LastName");
            }
        }

        public string Email { get { return _user.Email; } }
        public bool EmailVerified { get { return _user.EmailVerified; } }

        public IEnumerable<VTCountry> CountryOptions
        {
            get
            {
                // The countries are sorted by name again on each enumeration.
                foreach (VTCountry country in VTCountries.All.Values.OrderBy(a => a.Name))
                {
                    yield return country;
                }
            }
        }

        public VTCountry Country
        {
            // An empty code maps to VTCountry.Undefined. Otherwise the code is looked up in
            // VTCountries.All.
            get { return string.IsNullOrEmpty(_countryCode) ? VTCountry.Undefined : VTCountries.All[new VTCountryCode(_countryCode)]; }
            set
            {
                // Only the code string is kept; the getter rebuilds the country from it.
                _countryCode = value.Code.ToString();
                NotifyOfPropertyChange("Country");
            }
        }
        public string CountryCode { get { return _countryCode; } }

        public IEnumerable GenderOptions
        {
            get { return _genderOptions; }
            // keys=enum, values=names
        }
        public DictionaryEntry GenderKeyValue
        {
            // Indexes _genderOptions by _gender, so _gender must be Male or Female.
            get { return new DictionaryEntry(_gender, _genderOptions[_gender]); }
            set
            {
                _gender = (dravivioUser.dravivioUserGender)value.Key;
                NotifyOfPropertyChange("GenderKeyValue");
            }
        }

        public dravivioUser.dravivioUserGender Gender { get { return _gender; } }

        public DateTime BirthDate
        {
            get { return _birthDate; }
            set
            {
                Validations.CheckDateOfBirth(value);
                _birthDate = value;
                NotifyOfPropertyChange("BirthDate");
            }
        }

        public float Weight { get; set; }
        public float WeightGui
        {
            get { return _weightGui; }
            set
            {
                // The 20–150 kg limits are converted to the display unit. Ceiling and Floor keep
                // whole-number bounds inside the metric range. For example, converted limits of
                // 44.1 and 330.7 become 45 and 330.
                Validations.CheckMinMax(value, Math.Ceiling(ConvertWeightFromMetric(20f)),
                                               Math.Floor(ConvertWeightFromMetric(150f)));
                _weightGui = value;
                // The metric value is what Save maps to the user, rounded to one decimal place.
                Weight = (float)Math.Round(UnitHelper.ConvertUnitToMetric(UnitHelper.Quantity.Weight, value, _unitSystem), 1);
                NotifyOfPropertyChange("WeightGui");
            }
        }
        public string WeightSymbol
        {
            get { return UnitHelper.GetUnitSymbol(UnitHelper.Quantity.Weight, _unitSystem); }
        }
        
        public int Height { get; set; }
        public int HeightGui
        {
            get { return _heightGui; }
            set
            {
                // The limits are 100–300 cm converted to the display unit and rounded to whole
                // numbers.
                Validations.CheckMinMax(value, 
                                        ConvertHeightFromMetric(100),
                                        ConvertHeightFromMetric(300));
                _heightGui = value;
                // Stores the metric height, rounded to whole centimetres, for Save.
                Height = (int)Math.Round(UnitHelper.ConvertUnitToMetric(UnitHelper.Quantity.LengthCm, value, _unitSystem));
                NotifyOfPropertyChange("HeightGui");
            }
        }
        public string HeightSymbol
        {
            get { return UnitHelper.GetUnitSymbol(UnitHelper.Quantity.LengthCm, _unitSystem); }
        }


        public int FTP 
        {
            get { return _ftp; }
            set
            {
                Validations.CheckMinMax(value, 50, 500);
                _ftp = value;
                NotifyOfPropertyChange("FTP");
            }
        }
#endregion

#region Loading handling
        /// <summary>
        /// Fields are assigned directly, skipping setter validation and per-property notices;
        /// Refresh at the end announces them all. _unitSystem is set first because SetWeightGui and
        /// SetHeightGui convert with it. The fingerprint is taken last, after all values are read.
        /// </summary>
        protected override void DoLoad()
        {
            base.DoLoad();
            _unitSystem = _user.UnitSystem;
            _firstName = _user.FirstName;
            _lastName = _user.LastName;
            _countryCode = _user.CountryCode;
            _gender = _user.Gender;
            _birthDate = _user.BirthDate;
            Weight = _user.Weight;
            SetWeightGui();
            Height = _user.Height;
            SetHeightGui();
            _ftp = _user.FTP;
            LoadEditFingerPrint();
            Refresh();
        }

        /// <summary>
        /// Unlike the general settings page, the base unload runs before Save here. The fingerprint
        /// is still set when Save checks it.
        /// </summary>
        protected override void DoUnload()
        {
            base.DoUnload();
            Save();
            ClearEditFingerPrint();
        }
#endregion

#region Actions
        public void ChangeAvatar()
        {
            // Clears any earlier notification before the dialog opens.
            NotificationHide();

            string imageFile = _dialogService.OpenImageDialog();
            if (string.IsNullOrEmpty(imageFile))
            {
                return;
            }

            // Image.FromFile throws on a missing or unreadable file. The user then gets a logged
            // warning and an error notification, and nothing is changed.
            Image newImage = null;
            try
            {
                newImage = Image.FromFile(imageFile);
            }
            catch (Exception ex)
            {
                dravivioLogger.GetLogger(this).Warn("Cannot read image file=" + imageFile + " " + ex);
                _messenger.PublishOnUIThread(NotificationMessage.Error(Resources.OpenImageLoadError, this, false));
                return;
            }

            // Bike - one time only avatar change
            if (string.IsNullOrEmpty(_user.AvatarURL))
            {
                // Convert file path to real URL like file:///F:/source/vt-desktop/assets/logo.png
                string newURL = new System.Uri(imageFile).AbsoluteUri;
                _user.AvatarURL = newURL;
                NotifyOfPropertyChange(() => AvatarURL);
            }
            // The flag is set and the cache updated on every successful load, whether or not the
            // URL was just created.
            _user.AvatarChanged = true;
            _urlCache.UpdateImageDataForUrl(newImage, _user.AvatarURL);
        }

        /// <summary>
        /// Recomputes the displayed weight from the metric Weight and announces it; call it after
        /// Weight or the unit system changes.
        /// </summary>
        public void SetWeightGui()
        {
            _weightGui = ConvertWeightFromMetric(Weight);
            NotifyOfPropertyChange(() => WeightGui);
        }

        private float ConvertWeightFromMetric(float weight)
        {
            // Rounded to one decimal place to match how WeightGui stores metric weight.
            return (float)Math.Round(UnitHelper.ConvertUnitFromMetric(UnitHelper.Quantity.Weight, weight, _unitSystem), 1);
        }

        public void SetHeightGui()
        {
            _heightGui = ConvertHeightFromMetric(Height);
            NotifyOfPropertyChange(() => HeightGui);
        }

        private int ConvertHeightFromMetric(int height)
        {
            return (int)Math.Round(UnitHelper.ConvertUnitFromMetric(UnitHelper.Quantity.LengthCm, height, _unitSystem));
        }
#endregion

#region Private

        /// <summary>
        /// The AutoMapper configuration decides which properties reach _user. The user is saved
        /// only when the fingerprint from DoLoad exists and ShouldBeSaved reports changes.
        /// </summary>
        private void Save()
        {
            AutoMapperConfig.Mapper.Map(this, _user);
            if (_editFingerPrint != null && _user.ShouldBeSaved(_editFingerPrint))
            {
                _user.Save();
            }
        }


        private void LoadEditFingerPrint()
        {
            _editFingerPrint = _user.CreateEditFingerPrint();
        }
        private void ClearEditFingerPrint()
        {
            _editFingerPrint = null;
        }
#endregion

        /// <summary>
        /// On application exit it calls Unload so the pending edits go through DoUnload and Save.
        /// </summary>
        public void Handle(OnExitMessage message)
        {
            Unload();
        }
    }
}
