/*
 * Builds a translation table from the public string fields of Internationalization, pairing each
 * one with a same-named field of Helper as its location text. LoadList fills the
 * TranslationHandler that the grid binds to. Import clears that table and sets values by key, and
 * Export writes it out as an XML resources file. Edits reach the rows through binding, so Export
 * first commits the focused TextBox.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HomeMedia_Main.language;
using System.Xml;
using Microsoft.Win32;
using System.Reflection;
using System.IO;

namespace TranslatorHelper
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		private TranslationHandler handler;

		public MainWindow()
		{
			InitializeComponent();

			LoadList();
		}

		private void LoadList()
		{
			handler = new TranslationHandler();
			translationList.DataContext = handler;

			var textsType = typeof(Internationalization);
			var helperType = typeof(Helper);
			var list = textsType.GetFields();

			foreach (var f in list)
			{
				try
				{
					// Non-string fields are skipped, and any field whose value read throws, for
					// example a null value reaching ToString, is dropped by the empty catch below.
					if (f.FieldType != typeof(string))
					{
						continue;
					}

					// A Helper field with the same name supplies the Where text; with no such
					// field, or a null value, the row gets an empty string.
					var helperField = helperType.GetField(f.Name);
					var where = string.Empty;
					if (helperField != null)
					{
						var v = helperField.GetValue(helperType);
						if (v != null)
						{
							where = v.ToString();
						}
					}

					handler.AddTranslation(f.Name, f.GetValue(textsType).ToString(), where);
				}
				catch
				{
					// nothing
				}
			}
		}

		private void New_Click(object sender, RoutedEventArgs e)
		{
			foreach (var t in handler.Translations)
			{
				t.Translation = string.Empty;
			}
		}

		private void Quit_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Import_Click(object sender, RoutedEventArgs e)
		{
			var openFile = new OpenFileDialog
			{
				Filter = "XML files (*.xml)|*.xml"
			};

			if (openFile.ShowDialog() ?? false)
			{
				string fileName = openFile.FileName;

				XmlTextReader reader = null;
				// kept to be put back when the file can't be read
				var oldTranslations = handler.Translations.Select(t => t.Translation).ToList();
				try
				{
					// clear old translation
					handler.ResetTranslation();

					// ResetTranslation ran first, so any key absent from the file ends up empty
					// rather than keeping its previous value.
					reader = new XmlTextReader(fileName);
					reader.XmlResolver = null;

					while (reader.Read())
					{
						// Only string elements count, keyed by their name attribute; keys that
						// match no row are ignored by ChangeTranslation.
						if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("string"))
						{
							// get key
							var key = string.Empty;
							if (reader.HasAttributes)
							{
								reader.MoveToFirstAttribute();
								do
								{
									if (reader.Name.Equals("name"))
									{
										key = reader.Value;
										break;
									}
								} while (reader.MoveToNextAttribute());
								reader.MoveToElement();
							}
							// Assumes the text node follows the start tag directly; an empty
							// element yields an empty value. A parse error stops the import and
							// puts the old translations back.
							reader.Read();

							// add translation
							handler.ChangeTranslation(key, reader.Value);
						}
					}
				}
				catch (Exception exc)
				{
					// Values are put back by index, which lines up because an import only changes
					// Translation values and never adds or removes rows.
					for (int i = 0; i < oldTranslations.Count; ++i)
					{
						handler.Translations[i].Translation = oldTranslations[i];
					}
					MessageBox.Show(this, exc.Message);
				}
				finally
				{
					if (reader != null)
					{
						reader.Close();
					}
				}
			}
		}


		private void Export_Click(object sender, RoutedEventArgs e)
		{
			var saveFile = new SaveFileDialog
			{
				Filter = "XML files (*.xml)|*.xml",
			};

			saveFile.ShowDialog();
			// Cancelling the dialog leaves FileName empty, which skips the export.
			if (!string.IsNullOrEmpty(saveFile.FileName))
			{
				var fs = saveFile.OpenFile();
				XmlTextWriter writer = null;

				// UpdateSource pushes the focused TextBox's pending text into its row, so an edit
				// that is not yet committed is still written.
				try
				{
					// update new source
					UpdateSource();

					using (writer = new XmlTextWriter(fs, Encoding.Default))
					{
						writer.Formatting = Formatting.Indented;
						writer.WriteStartDocument();
						writer.WriteStartElement("resources");

						foreach (var t in handler.Translations)
						{
							// Empty translations are left out, so an exported file holds only
							// translated keys; importing it back empties every other row.
							if (!string.IsNullOrEmpty(t.Translation))
							{
								writer.WriteStartElement("string");
								writer.WriteAttributeString("name", t.Name);
								writer.WriteValue(t.Translation);
								writer.WriteEndElement();
							}
						}

						writer.WriteEndElement();
						writer.Flush();
					}
				}
				catch (Exception exc)
				{
					MessageBox.Show(this, exc.Message);
				}
				finally
				{
					if (writer != null)
					{
						writer.Close();
					}
				}

				fs.Close();
			}
		}

		/// <summary>
		/// Force textbox to update bindings source
		/// </summary>
		public void UpdateSource()
		{
			// Only the main window's focused element is checked; if it is not a TextBox, or its
			// Text has no binding, nothing changes.
			var txtbox = FocusManager.GetFocusedElement(Application.Current.MainWindow) as TextBox;
			if (txtbox == null)
			{
				return;
			}

			var be = txtbox.GetBindingExpression(TextBox.TextProperty);
			if (be != null)
			{
				be.UpdateSource();
			}
		}
	}
}
