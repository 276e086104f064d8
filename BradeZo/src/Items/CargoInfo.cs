/*
 * Holds one cargo entry's name, quality, image, cargo types, size and extra infos, and raises
 * PropertyChanged so bound views refresh. The DataProtectItem attributes mark which properties the
 * database helpers turn into typed fields. Serialize writes the entry to a JObject, and
 * Deserialize reads it back, matching cargo type names against the shared CargoInfoCollection
 * list. ImageSource finds the picture relative to the current project folder.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Modules.Database;
using static BradeZo.Model.Global;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using static BradeZo.Viewer.View.DrawingAsset;
using System.IO;
using System.Transactions;
using System.Windows.Media;
using BradeZo.Model;

namespace BradeZo.Items
{
	public class CargoInfo : ICargoInfo
	{
		public event PropertyChangedEventHandler? PropertyChanged;
		public void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		[DataProtectItem(SqlDbType.Text)]
		public string Name
		{
			get { return name; }
			set
			{
				name = value;
				OnPropertyChanged(nameof(Name));
			}
		}

		[DataProtectItem(SqlDbType.Real)]
		public double Quality
		{
			get { return quality; }
			set
			{
				quality = value;
				OnPropertyChanged(nameof(Quality));
			}
		}

		[DataProtectItem(SqlDbType.Text)]
		public string ImagePath
		{
			get { return imagePath; }
			set
			{
				imagePath = value;
				OnPropertyChanged(nameof(ImagePath));
				// The image depends on this path, so bindings to ImageSource are told to re-read
				// it too.
				OnPropertyChanged(nameof(ImageSource));
			}
		}

		[DataProtectItem(SqlDbType.Text)]
		public SafeList<ICargoType> CargoType
		{
			get { return cargoType; }
			set
			{
				cargoType = value;
				OnPropertyChanged(nameof(CargoType));
				// CargoTypeString is derived from this list, so its change is raised as well.
				OnPropertyChanged(nameof(CargoTypeString));
			}
		}

		public string CargoTypeString
		{
			get
			{
				// Joins the type names with commas, for example "Box,Pallet"; gives an empty
				// string when the list is null.
				return CargoType == null ? "" : string.Join(',', CargoType.Select(x => x.Name).ToList());
			}
		}

		[DataProtectItem(SqlDbType.Text)]

		public CargoSize Size
		{
			get { return cargoSize; }
			set
			{
				cargoSize = value;
				OnPropertyChanged(nameof(Size));
			}
		}

		[DataProtectItem(SqlDbType.Text)]
		public CargoAInfos Infos { get; set; } = new CargoAInfos();

		[DataProtectItem(SqlDbType.Text)]
		public double ImageRotate
		{
			get { return imageRotate; }
			set
			{ 
				imageRotate = value;
				OnPropertyChanged(nameof(ImageRotate));
				// Rotation and the area lock below also raise ImageSource so the drawn picture is
				// rebuilt.
				OnPropertyChanged(nameof(ImageSource));
			}
		}

		[DataProtectItem(SqlDbType.Int)]
		public bool NotCalcAreaLock
		{
			get => notCalcAreaLock;
			set
			{
				notCalcAreaLock = value;
				OnPropertyChanged(nameof(NotCalcAreaLock));
				OnPropertyChanged(nameof(ImageSource));
			}
		}
		public ImageSource ImageSource
		{
			get
			{
				//根据ImagePath,拼接成Images文件夹相对路径,判断这个ImagePath是否以这个开头,开头去掉开头添加
				var DirectoryName = System.IO.Path.GetDirectoryName(Global.Instance.CurrentProjectPath);
				// Example: with project file D:\p\a.prj and a cleaned project name P, this prefix
				// is D:\p\P\Images and POITemplatePath is D:\p\P.
				var imagePath = DirectoryName + @"\" + SCanvas.PureString(DataModel.model.ProjectName) + @"\Images";
				var POITemplatePath = DirectoryName + @"\" + SCanvas.PureString(DataModel.model.ProjectName);
				// The absolute-to-relative rewrite happens only when a project is open.
				if (!string.IsNullOrEmpty(Global.Instance.CurrentProjectPath))
				{
					if (!string.IsNullOrEmpty(ImagePath))
					{
						// An absolute path under the project's Images folder is cut to
						// \Images\x.png through the setter, so reading ImageSource can change
						// ImagePath and fire its change events.
						if (ImagePath.StartsWith(imagePath))
							ImagePath = @"\Images" + ImagePath.Substring(imagePath.Length);
					}
				}
				if (string.IsNullOrEmpty(ImagePath))
				{
					return DrawingAsset.SKImageLib.NoPic.ImageSource;
				}
				else
				{
					var fileCheck = POITemplatePath + ImagePath;
					// The image library is keyed by the full path, for example D:\p\P +
					// \Images\x.png.
					return DrawingAsset.SKImageLib[fileCheck].ImageSource;
				}
			}
		}
		private string name = "";
		private double quality = 0;
		private string imagePath = "";
		private double imageRotate = 0;

		private SafeList<ICargoType> cargoType = new SafeList<ICargoType>();

		private CargoSize cargoSize = null;

		private bool notCalcAreaLock = false;

		public void Deserialize(object obj, JObject jobj)
		{
			// Cleared first so the list holds only the types named in this JSON, not earlier ones.
			CargoType.Clear();
			if (jobj["Name"] != null) Name = jobj["Name"].ToObject<string>();
			if (jobj["Quality"] != null) Quality = jobj["Quality"].ToObject<double>();
			// Stored with backslashes; Serialize turns them back into forward slashes.
			if (jobj["ImagePath"] != null) ImagePath = jobj["ImagePath"].ToObject<string>().Replace("/", "\\");
			if (jobj["CargoType"] != null)
			{
				var cargoTypeNames = jobj["CargoType"].ToObject<List<string>>();
				if (cargoTypeNames != null && cargoTypeNames.Count > 0)
				{
					foreach (var cargoTypeName in cargoTypeNames)
					{
						// Each name is matched to the first known type with that name; names with
						// no match are dropped.
						var ct = CargoInfoCollection.Instance.CargoTypes.Where(c => c.Name == cargoTypeName).FirstOrDefault();
						if (ct != null)
							CargoType.Add(ct);
					}
				}
			}


			// When the key is missing, the current Size stays as it was, and the same holds for
			// Infos.
			if (jobj["Size"] != null)
			{
				CargoSize size = new CargoSize();
				size.Deserialize(this, jobj["Size"] as JObject);
				Size = size;
			}
			if (jobj["Infos"] != null)
			{
				CargoAInfos infos = new CargoAInfos();
				infos.Deserialize(this, (JObject)jobj["Infos"]);
				Infos = infos;
			}
			if (jobj["ImageRotate"] != null) ImageRotate = jobj["ImageRotate"].ToObject<double>();
			if (jobj["NotCalcAreaLock"] != null) NotCalcAreaLock = jobj["NotCalcAreaLock"].ToObject<bool>();
		}

		public void Dispose()
		{
		}

		public JObject Serialize()
		{
			var jobj = new JObject();
			jobj.Add(new JProperty("Name", Name));
			jobj.Add(new JProperty("Quality", Quality));
			jobj.Add(new JProperty("ImagePath", ImagePath.Replace("\\", "/")));
			// Only the type names are written, which Deserialize resolves again by name.
			jobj.Add(new JProperty("CargoType", CargoType.Select(x => x.Name).ToList()));
			// Size is left out when null, matching the optional read in Deserialize.
			if (Size != null) jobj.Add(new JProperty("Size", Size.Serialize()));
			jobj.Add(new JProperty("Infos", Infos.Serialize()));
			jobj.Add(new JProperty("ImageRotate", ImageRotate));
			jobj.Add(new JProperty("NotCalcAreaLock", NotCalcAreaLock));
			return jobj;
		}
	}
}
