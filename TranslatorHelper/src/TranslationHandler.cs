using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TranslatorHelper
{
	/// <summary>
	/// Row source for the grid; Translations exists from the start, so the grid bound before the
	/// first AddTranslation shows every row added later.
	/// </summary>
	class TranslationHandler : INotifyPropertyChanged
	{
		public ObservableCollection<Translate> Translations { get; private set; } = new ObservableCollection<Translate>();

		public void AddTranslation(string name, string english, string where)
		{
			if (Translations == null)
			{
				Translations = new ObservableCollection<Translate>();
			}

			Translations.Add(new Translate(name, english, where));
		}

		private Translate GetTranslation(string name)
		{
			foreach (var t in Translations)
			{
				// First exact, case-sensitive match wins; duplicate names after it are
				// unreachable.
				if (t.Name.Equals(name))
				{
					return t;
				}
			}

			return null;
		}

		public void ResetTranslation()
		{
			foreach (var t in Translations)
			{
				t.Translation = string.Empty;
			}
		}

		public void ChangeTranslation(string name, string trans)
		{
			var t = GetTranslation(name);
			if (t == null)
			{
				// Unknown or empty keys from an imported file are ignored.
				return;
			}
			t.Translation = trans;

			// maj listview
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs("Translations"));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
