namespace Allalio.Bf.Configuration.Notifications
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Runtime.Serialization;
	using Allalio.Bf.Dtl.Data;
	using Allalio.Components;
	using Allalio.Components.Data;
	using Allalio.Components.DataObject;
	using Allalio.Configuration;
	using Allalio.Components.InterfaceParser;

    using Allalio.Bf.Configuration;
	
	[Serializable]
	public abstract class BfcBaseSubscriptionDataObject : AllalioBaseDataObject, IAllalioConfigurationHolder
	{
		/// <summary>
		/// Хранилище значения свойства Data
		/// </summary>
		private object data;

		/// <summary>
		/// Хранилище значения свойства Kind
		/// </summary>
		private string kind;

		/// <summary>
		/// Хранилище значения свойства Description
		/// </summary>
		private string description;

		/// <summary>
		/// Хранилище значения свойства Urgent
		/// </summary>
		private bool urgent;

		/// <summary>
		/// Хранилище значения свойства UrgentVisible
		/// </summary>
		private bool urgentVisible;


		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected BfcBaseSubscriptionDataObject(SerializationInfo info, StreamingContext context)
			 : base(info, context)
		{
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		protected BfcBaseSubscriptionDataObject()
		{
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}


		public IAllalioConfiguration Configuration {get; set;}

		/// <summary>
		/// Объект подписки, настройки включения
		/// </summary>
		public object Data
		{
			get
			{
				return data;
			}
			set
			{
				// SetPropertyValue returns false when the value is unchanged, so reassigning the
				// same Data skips the whole refresh below.
				if(!SetPropertyValue(() => Data, ref data, value))
					return;

				// View properties are refreshed from Data first, so Description and Kind below
				// describe the new subscription state.
				UpdatePropertiesByData();

				// Description and Kind become null when Data is not an IBfdSubscriptionData.
				Description = (Data as IBfdSubscriptionData).With(i => i.ToString(this.Configuration));

				UpdateKind();

				// Kind is raised again even if UpdateKind left it unchanged, so listeners always
				// re-read it after Data changes.
				RaisePropertyChanged(() => Kind);
			}
		}
		
		private void UpdateKind()
		{
			Kind = (Data as IBfdSubscriptionData).With(i => i.Kind);
		}

		/// <summary>
		/// Вид события
		/// </summary>
		public string Kind
		{
			get
			{
				return kind;
			}
			set
			{
				SetPropertyValue(() => Kind, ref kind, value);
			}
		}

		/// <summary>
		/// Подпись
		/// </summary>
		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				SetPropertyValue(() => Description, ref description, value);
			}
		}

		/// <summary>
		/// Использовать срочность
		/// </summary>
		[BfdBindingVisible("UrgentVisible")]
		public bool Urgent
		{
			get
			{
				return urgent;
			}
			set
			{
				SetPropertyValue(() => Urgent, ref urgent, value);
			}
		}

		/// <summary>
		/// Видимость Urgent
		/// </summary>
		public bool UrgentVisible
		{
			get
			{
				return urgentVisible;
			}
			set
			{
				SetPropertyValue(() => UrgentVisible, ref urgentVisible, value);
			}
		}

		/// <summary>
		/// Обновить объект данных, по свойствам связанным с объектом данных
		/// </summary>
		private void UpdatePropertiesByData()
		{
			// Runs under the "DataLock" key, the same key used in OnPropertyChanged, so the two
			// update directions do not trigger each other in a loop.
			UpdateProperty("DataLock", () => DoUpdatePropertiesByData());
		}

		/// <summary>
		/// Обновление свойств по объекту данных
		/// </summary>
		protected abstract void DoUpdatePropertiesByData();

		/// <summary>
		/// Проиндексированные базовые имена свойств вида
		/// </summary>
		private static string[] basePropertyNames;
		/// <summary>
		/// Built lazily once per process from the base view interfaces plus IDBfSubscription; no
		/// lock, so concurrent first access may build it twice with the same result.
		/// </summary>
		private static string[] BasePropertyNames
		{
			get
			{
				if(basePropertyNames == null)
				{
					var viewType = typeof (IDBfBaseSubscriptionDetailView);
					var interfaceInfos = AllalioInterfaceParser.ParseInterfaces(viewType.AllInterfaces()
						.Union(new[]
						       	{
						       		typeof (IDBfSubscription)
						       	})
						.ToArray());

					basePropertyNames = interfaceInfos
						.SelectMany(i => i.Properties.Keys)
						.Distinct()
						.ToArray();
				}

				return basePropertyNames;
			}
		}

		/// <summary>
		/// Обработка изменения какого либо свойства
		/// </summary>
		/// <param name="ea"></param>
		protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs ea)
		{
			base.OnPropertyChanged(ea);

            // Changes to base properties (Kind, Description, Urgent and so on) never write back
            // into Data; only properties of derived views do.
            if (BasePropertyNames.Contains(ea.PropertyName))
                return;

			UpdateProperty("DataLock", () => DoUpdateDataByProperties());
		}

		/// <summary>
		/// Обновить объект данных, по свойствам вида
		/// </summary>
		protected abstract void DoUpdateDataByProperties();


		/// <summary>
		/// Варианты доставки
		/// </summary>
		private readonly List<BfdDeliveryMethodItem> deliveryMethods = new List<BfdDeliveryMethodItem>();

		/// <summary>
		/// Варианты доставки
		/// </summary>
		public IEnumerable<BfdDeliveryMethodItem> DeliveryMethods
		{
			get
			{
				// A copy is returned, so callers cannot change the internal list.
				return deliveryMethods.ToArray();
			}
		}


        public void SetDeliveryMethods
            (IEnumerable<BfdDeliveryMethodItem> items, AllalioEnumValue _currentDeliveryMethod)
        {
            deliveryMethods.Clear();
            deliveryMethods.AddRange(items);

			// With no delivery methods the channel selector is disabled and the setter below
			// returns before touching per-channel fields.
			CurrentDeliveryMethodEnabled = deliveryMethods.Any();

            // A null current method falls back to the first item's kind, or to the default value
            // when the list is empty.
            if (_currentDeliveryMethod.IsNull)
                CurrentDeliveryMethod = deliveryMethods.FirstOrDefault()
                    .With(i => i.Kind.ToEnumValue());
            else
                CurrentDeliveryMethod = _currentDeliveryMethod;
        }
       
        /// <summary>
        /// Хранилище значения свойства CurrentDeliveryMethodEnabled
        /// </summary>
        private bool currentDeliveryMethodEnabled;

        /// <summary>
        /// Выбранный вариант доставки доступен для выбора
        /// </summary>
		public bool CurrentDeliveryMethodEnabled
		{
			get
			{
				return currentDeliveryMethodEnabled;
			}
			set
			{
				SetPropertyValue(() => CurrentDeliveryMethodEnabled, ref currentDeliveryMethodEnabled, value);
			}
		}

        /// <summary>
        /// Хранилище значения свойства CurrentDeliveryMethod
        /// </summary>
        private AllalioEnumValue currentDeliveryMethod;

        /// <summary>
        /// Признак: в обработке события изменения способа доставки
        /// </summary>
        public bool ProcessingDeliveryMethodChange
    	{
    		get;
    		set;
    	}

        /// <summary>
        /// Текущий вариант доставки
        /// </summary>
        [BfdBindingEnabled("CurrentDeliveryMethodEnabled")]
        public AllalioEnumValue CurrentDeliveryMethod
        {
            get
            {
                return currentDeliveryMethod;
            }
            set
            {
                // The flag stays true for the whole setter, including the channel field
                // assignments below, and is reset even if one of them throws.
                ProcessingDeliveryMethodChange = true;
                try
				{
					SetPropertyValue(() => CurrentDeliveryMethod, ref currentDeliveryMethod, value);

					if(!deliveryMethods.Any())
						return;

					// Per-channel fields are loaded under the "DeliveryMethods" key so their
					// setters writing back into DeliveryItem do not re-enter this block.
					UpdateProperty("DeliveryMethods", () =>
					{
						var item = DeliveryItem;

						// Pop-up delivery disables body formatting, enables urgency and disables
						// text format choice; only email allows choosing a text format.
						BodyFormatsDisable = (CurrentDeliveryMethod.ToValue<BfDeliveryMethodKind>() == BfDeliveryMethodKind.PopUp);
						
						// When no item matches the chosen kind, the fields are reset to their
						// default values.
						DeliveryMethodActive = item.With(i => i.DeliveryMethodActive);
						Subject = item.With(i => i.Subject);
						Body = item.With(i => i.Body);
						TextFormat = item.With(i => i.TextFormat.ToEnumValue());

						TextFormatEnabled = CurrentDeliveryMethod.ToValue<BfDeliveryMethodKind>() == BfDeliveryMethodKind.Email;
						UrgentVisible = CurrentDeliveryMethod.ToValue<BfDeliveryMethodKind>() == BfDeliveryMethodKind.PopUp;
					});
				}
				finally
				{
					ProcessingDeliveryMethodChange = false;
				}
            }
        }

		private BfdDeliveryMethodItem DeliveryItem
		{
			get
			{
				var kind = CurrentDeliveryMethod.ToValue<BfDeliveryMethodKind>();

				// Returns the first item of the chosen kind, or null when none matches, in which
				// case the write-backs in the setters below do nothing.
				return deliveryMethods.FirstOrDefault(i => i.Kind == kind);
			}
		}

		/// <summary>
		/// Текст оповещения
		/// </summary>
		[BfdBindingEnabled("DeliveryMethodActive")]
		[BfdBindingCustom("BodyFormatsDisable", "Properties.DisableFormats")]
		[BfdBindingEnabled("CurrentDeliveryMethodEnabled")]
		public string Body
		{
			get
			{
				return body;
			}
			set
			{
				SetPropertyValue(() => Body, ref body, value);
				
				// Each edit is copied into the item of the current channel, so switching channels
				// keeps what was typed for each one.
				DeliveryItem.With(i => i.Body = Body);
			}
		}
		
		/// <summary>
		/// Хранилище значения свойства Body
		/// </summary>
		private string body;



		/// <summary>
		/// Тема оповещения
		/// </summary>
		[BfdBindingEnabled("CurrentDeliveryMethodEnabled")]
		[BfdBindingEnabled("DeliveryMethodActive")]
		public string Subject
		{
			get
			{
				return subject;
			}
			set
			{
				SetPropertyValue(() => Subject, ref subject, value);

				DeliveryItem.With(i => i.Subject = Subject);
			}
		}

		/// <summary>
		/// Хранилище значения свойства Subject
		/// </summary>
		private string subject;
        

		/// <summary>
		/// Использовать данный метод оскрытой доставки
		/// </summary>
		[BfdBindingEnabled("CurrentDeliveryMethodEnabled")]
		public bool DeliveryMethodActive 
		{
			get
			{
				return deliveryMethodActive;
			}
			set
			{
				SetPropertyValue(() => DeliveryMethodActive, ref deliveryMethodActive, value);

				DeliveryItem.With(i => i.DeliveryMethodActive = DeliveryMethodActive);
			}
		}

		/// <summary>
		/// Хранилище значения свойства DeliveryMethodActive
		/// </summary>
		private bool deliveryMethodActive;
		
		/// <summary>
		/// Текстовый фомат письма
		/// </summary>
		public AllalioEnumValue TextFormat
		{
			get
			{
				return textFormat;
			}
			set
			{
				SetPropertyValue(() => TextFormat, ref textFormat, value);

				// Stored in the item as the typed enum while the view keeps the AllalioEnumValue
				// wrapper.
				DeliveryItem.With(i => i.TextFormat = TextFormat.ToValue<BfDeliveryMethodTextFormat>());
			}
		}

		/// <summary>
		/// Хранилище значения свойства TextFormat
		/// </summary>
		private AllalioEnumValue textFormat;

		/// <summary>
		/// Текстовый фомат письма доступен для выбора
		/// </summary>
		public bool TextFormatEnabled
		{
			get
			{
				return textFormatEnbaled;
			}
			set
			{
				SetPropertyValue(() => TextFormatEnabled, ref textFormatEnbaled, value);
			}
		}

		/// <summary>
		/// Хранилище значения свойства TextFormatEnabled
		/// </summary>
		private bool textFormatEnbaled;

		/// <summary>
		/// Форматы тела письма запрещены для выбора
		/// </summary>
		public bool BodyFormatsDisable
		{
			get
			{
				return bodyFormatsDisable;
			}
			set
			{
				SetPropertyValue(() => BodyFormatsDisable, ref bodyFormatsDisable, value);
			}
		}

		/// <summary>
		/// Хранилище значения свойства BodyFormatsDisable
		/// </summary>
		private bool bodyFormatsDisable;

	

	}
}
