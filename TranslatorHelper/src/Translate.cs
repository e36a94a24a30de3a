/*
 * Holds one row of the table: a key, its English text and location, all fixed at construction, and
 * an editable translation that raises PropertyChanged on every set, so bound grid cells show
 * values changed by import or clearing.
 */
using System.ComponentModel;

namespace TranslatorHelper
{
	class Translate : INotifyPropertyChanged
	{
		private string _translation;

		public string Name { get; private set; }

		public string English { get; private set; }

		public string Translation
		{
			get
			{
				return _translation;
			}
			set
			{
				this._translation = value;

				if (this.PropertyChanged != null)
				{
					this.PropertyChanged(this, new PropertyChangedEventArgs("Translation"));
				}
			}
		}

		public string Where { get; private set; }

		public Translate(string name, string english, string where)
		{
			this.Name = name;
			this.English = english;
			this.Where = where;
			this.Translation = string.Empty;
		}

		public override string ToString()
		{
			return Name + " => " + Translation;
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
