/*
 * Backs a dialog where the user picks an object type, then one object of that type from an
 * ExtranSystem. At construction it records the full names of the editor's form classes. Types
 * offers only concrete BusinessEntity classes from two assemblies that have a matching form and at
 * least one object in the system, sorted by name. Setting SelectedType raises a change for
 * BusinessEntities, whose getter queries the system by the type's short name on every read.
 * CloseCommand clears the selected entity before closing while OkCommand keeps it, so a caller can
 * tell the two apart by SelectedEntity.
 */
using FogProModule.Common.UI;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using Evdania.HE_Editor.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace FogProModule.ObjectDialog.ViewModels
{
    public class SelectObjectDialogViewModel : INotifyPropertyChanged
    {

        #region Fields

        private readonly ExtranSystem _extranSystem;

        private Type _selectedType;
        private BusinessEntity _selectedEntity;
        /// <summary>
        /// Full names of classes starting with Evdania.HE_Editor.Core.Frm, filled once in the
        /// constructor and read by FormExists.
        /// </summary>
        private readonly HashSet<string> _formClassNames = new HashSet<string>();

        #endregion Fields

        #region Constructor

        public SelectObjectDialogViewModel(ExtranSystem extranSystem)
        {
            _extranSystem = extranSystem;

            // Only the assembly holding FrmSchacht is scanned, so forms in any other assembly are
            // not recorded.
            var formTypes = typeof(FrmSchacht).Assembly.GetTypes().Where(t => t.IsClass && t.FullName.StartsWith("Evdania.HE_Editor.Core.Frm"));
            foreach (var formType in formTypes)
            {
                _formClassNames.Add(formType.FullName);
            }
        }

        #endregion

        #region Properties

        public System.Action CloseAction { get; set; }

        public Type SelectedType
        {
            get => _selectedType;
            set
            {
                if (value != _selectedType)
                {
                    _selectedType = value;
                    // Notifies BusinessEntities rather than SelectedType, so bound entity lists
                    // reload. Bindings to SelectedType itself get no notification.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BusinessEntities)));
                }
            }
        }

        /// <summary>
        /// Raises no change notification, so the view does not learn of changes made in code, such
        /// as the reset in OnClose.
        /// </summary>
        public BusinessEntity SelectedEntity
        {
            get => _selectedEntity;
            set
            {
                if (value != _selectedEntity)
                {
                    _selectedEntity = value;
                }
            }
        }

        /// <summary>
        /// Rebuilt on every read by scanning both assemblies and querying the system once per
        /// candidate type.
        /// </summary>
        public List<UiHelper<Type>> Types
        {
            get
            {
                var frameworkAssembly = typeof(BusinessEntity).Assembly;
                var dataObjectsAssembly = typeof(SchachtDO).Assembly;
                var assemblies = new List<Assembly> { frameworkAssembly, dataObjectsAssembly };
                var typeList = GetTypeList(assemblies);
                var result = new List<UiHelper<Type>>();
                foreach (var type in typeList)
                {
                    result.Add(new UiHelper<Type>(type, type.Name));
                }
                return result;
            }
        }

        public List<UiHelper<BusinessEntity>> BusinessEntities
        {
            get
            {
                if (_selectedType == null)
                { return new List<UiHelper<BusinessEntity>>(); }

                // Looks objects up by Type.Name, the name without its namespace.
                var entities = _extranSystem.GetList(_selectedType.Name);
                if (entities.Any())
                {
                    return entities.Select(e => new UiHelper<BusinessEntity>(e, e.Name)).ToList();
                }
                return new List<UiHelper<BusinessEntity>>();
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Keeps concrete classes that derive from BusinessEntity, have a form and have at least
        /// one object. The result is sorted by Name with culture-sensitive string comparison.
        /// </summary>
        private List<Type> GetTypeList(List<Assembly> assemblies)
        {
            var result = new List<Type>();
            foreach (var assembly in assemblies)
            {
                result.AddRange(
                    assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract &&
                        t.IsAssignableTo(typeof(BusinessEntity)) && FormExists(t) && _extranSystem.GetList(t.Name).Any()));
            }
            result.Sort((a, b) => a.Name.CompareTo(b.Name));
            return result;
        }

        private bool FormExists(Type type)
        {
            // RohrDO is accepted without a form lookup.
            if (type == typeof(RohrDO))
            { return true; }

            string className = type.Name;
            // Drops the last two characters, e.g. SchachtDO gives Evdania.HE_Editor.Core.FrmSchacht;
            // a name shorter than two characters throws.
            className = className.Substring(0, className.Length - 2);
            string formClassName = $"Evdania.HE_Editor.Core.Frm{className}";
            return _formClassNames.Contains(formClassName);
        }

        #endregion Methods


        #region Commands

        public RelayCommand OkCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    OnOkClick();
                });
            }
        }

        private void OnOkClick()
        {
            CloseAction?.Invoke();
        }

        public RelayCommand CloseCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    OnClose();
                });
            }
        }

        private void OnClose()
        {
            // Clearing the selection means a cancelled dialog leaves SelectedEntity null.
            _selectedEntity = null;
            CloseAction?.Invoke();
        }


        #endregion Commands

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and raises nothing when the default comparer finds the values equal.
        /// Otherwise it stores the value and notifies with the caller's member name.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) { return false; }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        #endregion INotifyPropertyChanged Implementation
    }
}
