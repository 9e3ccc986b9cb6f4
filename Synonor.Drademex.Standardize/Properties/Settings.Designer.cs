namespace Synonor.Drademex.Standardize.Properties
{
	using System;
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Configuration;
	using System.Diagnostics;
	using System.Runtime.CompilerServices;

	[GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.5.0.0")]
	[CompilerGenerated]
	internal sealed class Settings : ApplicationSettingsBase
	{
		private static Settings defaultInstance = (Settings)SettingsBase.Synchronized(new Settings());

		public static Settings Default
		{
			get
			{
				return Settings.defaultInstance;
			}
		}

		[ApplicationScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("PremiseAndStreet.SubBuilding.Type;PremiseAndStreet.Building.Type")]
		public string BuildingMapping
		{
			get
			{
				return (string)this["BuildingMapping"];
			}
		}

		[ApplicationScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("PremiseAndStreet.Building.Description;PremiseAndStreet.SubBuilding.Description")]
		public string LevelMapping
		{
			get
			{
				return (string)this["LevelMapping"];
			}
		}

		[ApplicationScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("PremiseAndStreet.MajorStreet.Type;PremiseAndStreet.MinorStreet.Type")]
		public string StreetTypeMapping
		{
			get
			{
				return (string)this["StreetTypeMapping"];
			}
		}

		[ApplicationScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("PremiseAndStreet.MinorStreet.Pre-Directional;PremiseAndStreet.MajorStreet.Pre-Directional")]
		public string PreDirectionalMapping
		{
			get
			{
				return (string)this["PreDirectionalMapping"];
			}
		}

		[ApplicationScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("PremiseAndStreet.MinorStreet.Post-Directional;PremiseAndStreet.MajorStreet.Post-Directional")]
		public string PostDirectionalMapping
		{
			get
			{
				return (string)this["PostDirectionalMapping"];
			}
		}

		[DebuggerNonUserCode]
		[ApplicationScopedSetting]
		[DefaultSettingValue("PremiseAndStreet.MinorStreet.Pre-Directional;PremiseAndStreet.MinorStreet.Post-Directional;PremiseAndStreet.MajorStreet.Pre-Directional;PremiseAndStreet.MajorStreet.Post-Directional")]
		public string DirectionalMapping
		{
			get
			{
				return (string)this["DirectionalMapping"];
			}
		}

		[DebuggerNonUserCode]
		[ApplicationScopedSetting]
		[DefaultSettingValue("PremiseAndStreet.POBox.Description")]
		public string POBoxTypeMapping
		{
			get
			{
				return (string)this["POBoxTypeMapping"];
			}
		}

		[ApplicationScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("Name.Title")]
		public string TitleMapping
		{
			get
			{
				return (string)this["TitleMapping"];
			}
		}

		[ApplicationScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("Name.Forenames")]
		public string ForenameMapping
		{
			get
			{
				return (string)this["ForenameMapping"];
			}
		}

		[DebuggerNonUserCode]
		[ApplicationScopedSetting]
		[DefaultSettingValue("Name.SurnamePrefix")]
		public string SurnamePrefixMapping
		{
			get
			{
				return (string)this["SurnamePrefixMapping"];
			}
		}

		[ApplicationScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("Name.SurnameSuffix")]
		public string SurnameSuffixMapping
		{
			get
			{
				return (string)this["SurnameSuffixMapping"];
			}
		}

		[ApplicationScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("Name.Honorifics")]
		public string HonorificsMapping
		{
			get
			{
				return (string)this["HonorificsMapping"];
			}
		}

		[DebuggerNonUserCode]
		[DefaultSettingValue("Company")]
		[ApplicationScopedSetting]
		public string CompanyMapping
		{
			get
			{
				return (string)this["CompanyMapping"];
			}
		}

		[ApplicationScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("Position")]
		public string PositionMapping
		{
			get
			{
				return (string)this["PositionMapping"];
			}
		}

		[DefaultSettingValue("Division")]
		[DebuggerNonUserCode]
		[ApplicationScopedSetting]
		public string DivisionMapping
		{
			get
			{
				return (string)this["DivisionMapping"];
			}
		}

		[DebuggerNonUserCode]
		[ApplicationScopedSetting]
		[DefaultSettingValue("Province")]
		public string ProvinceMapping
		{
			get
			{
				return (string)this["ProvinceMapping"];
			}
		}

		[ApplicationScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("Locality")]
		public string LocalityMapping
		{
			get
			{
				return (string)this["LocalityMapping"];
			}
		}

		[ApplicationScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("DependentLocality")]
		public string DependentLocalityMapping
		{
			get
			{
				return (string)this["DependentLocalityMapping"];
			}
		}

		[ApplicationScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("DoubleDependentLocality")]
		public string DoubleDependentLocalityMapping
		{
			get
			{
				return (string)this["DoubleDependentLocalityMapping"];
			}
		}

		[DebuggerNonUserCode]
		[DefaultSettingValue("Title;Forename;SurnamePrefix;CommonSurname;SurnameSuffix;Honorifics")]
		[ApplicationScopedSetting]
		public string NameMapping
		{
			get
			{
				return (string)this["NameMapping"];
			}
		}

		[DefaultSettingValue("BuildingType;FlatType;Level;StreetType;Directional;POBoxType")]
		[ApplicationScopedSetting]
		[DebuggerNonUserCode]
		public string PremiseMapping
		{
			get
			{
				return (string)this["PremiseMapping"];
			}
		}

		[ApplicationScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("Name.Surname")]
		public string SurnameMapping
		{
			get
			{
				return (string)this["SurnameMapping"];
			}
		}

		[DefaultSettingValue("StreetType:StandardSpelling:80;StreetType:StandardAbbreviation:81;StreetType:PrimaryLanguage:82;Pre-Directional:StandardSpelling:83;Pre-Directional:StandardAbbreviation:84;Pre-Directional:PrimaryLanguage:85;Post-Directional:StandardSpelling:86;Post-Directional:StandardAbbreviation:87;Post-Directional:PrimaryLanguage:88;BuildingType:StandardSpelling:89;BuildingType:StandardAbbreviation:90;BuildingType:PrimaryLanguage:91;FlatType:StandardSpelling:92;FlatType:StandardAbbreviation:93;FlatType:PrimaryLanguage:94;Level:StandardSpelling:95;Level:StandardAbbreviation:96;Level:PrimaryLanguage:97;POBoxType:StandardSpelling:98;POBoxType:StandardAbbreviation:99;POBoxType:PrimaryLanguage:100;Title:StandardSpelling:101;Title:StandardAbbreviation:102;Title:PrimaryLanguage:103;Forenames:StandardSpelling:104;Forenames:StandardAbbreviation:105;Forenames:PrimaryLanguage:106;SurnamePrefix:StandardSpelling:107;SurnamePrefix:StandardAbbreviation:108;SurnamePrefix:PrimaryLanguage:109;Surname:StandardSpelling:110;Surname:StandardAbbreviation:111;Surname:PrimaryLanguage:112;SurnameSuffix:StandardSpelling:113;SurnameSuffix:StandardAbbreviation:114;SurnameSuffix:PrimaryLanguage:115;Honorifics:StandardSpelling:116;Honorifics:StandardAbbreviation:117;Honorifics:PrimaryLanguage:118;Position:StandardSpelling:119;Position:StandardAbbreviation:120;Position:PrimaryLanguage:121;Company:StandardSpelling:122;Company:StandardAbbreviation:123;Company:PrimaryLanguage:124;Division:StandardSpelling:125;Division:StandardAbbreviation:126;Division:PrimaryLanguage:127;DoubleDependentLocality:StandardSpelling:128;DoubleDependentLocality:StandardAbbreviation:129;DependentLocality:StandardSpelling:130;DependentLocality:StandardAbbreviation:131;Locality:StandardSpelling:132;Locality:StandardAbbreviation:133;Province:StandardSpelling:134;Province:StandardAbbreviation:135;")]
		[DebuggerNonUserCode]
		[ApplicationScopedSetting]
		public string NormalizationEventMapping
		{
			get
			{
				return (string)this["NormalizationEventMapping"];
			}
		}

		[DebuggerNonUserCode]
		[ApplicationScopedSetting]
		[DefaultSettingValue("Province:137;Locality:138;DependentLocality:139;Postcode:136;")]
		public string DerivationEventMapping
		{
			get
			{
				return (string)this["DerivationEventMapping"];
			}
		}

		[DefaultSettingValue("Title;Forenames;SurnamePrefix;Surname;SurnameSuffix;Honorifics;Position;Company;Division;Pre-Directional;Post-Directional;StreetType;BuildingType;FlatType;Level;POBoxType;Province;Locality;DependentLocality;DoubleDependentLocality;")]
		[ApplicationScopedSetting]
		[DebuggerNonUserCode]
		public string NormalizeTypes
		{
			get
			{
				return (string)this["NormalizeTypes"];
			}
		}

		[DefaultSettingValue("Name.Title.Gender;Name.Forenames.Gender;")]
		[DebuggerNonUserCode]
		[ApplicationScopedSetting]
		public string GenderMapping
		{
			get
			{
				return (string)this["GenderMapping"];
			}
		}

		public Settings()
		{
		}
	}
}
