/*
 * Maps Java class names from eight Java packages to the managed types that wrap them, so the
 * Android runtime can find the managed type for a Java class by name. RegisterPackages hands
 * TypeManager the package prefixes together with one lookup delegate per prefix. Each delegate
 * builds its package's table of "javaName:managedName" strings on its first call, keeps it in a
 * static field, and passes it with the requested name to the shared Lookup helper. Lookup resolves
 * the mapped managed name to a Type, or yields null. The per-package lookups are private and
 * reachable only through the delegates, so none of them can be called through TypeManager before
 * RegisterPackages has run.
 */
using System;
using Android.Runtime;

namespace Java.Interop {
	/// <summary>
	/// Holds only static members: one registration entry point, a cached mapping table and a lookup
	/// method for each of the eight packages, and one common resolver that all eight lookups share.
	/// </summary>
	internal class __TypeRegistrations {
		/// <summary>
		/// Registers the eight package prefixes with TypeManager. The two arrays are parallel: the
		/// converter at index i serves the prefix at index i, and both arrays list the packages in
		/// the same order, eight entries each. To add a package, add its prefix and its converter
		/// at the same position in both arrays. If the two orders drift apart, a prefix is paired
		/// with another package's table, and lookups for that package then find no matching entry
		/// and return null.
		/// </summary>
		public static void RegisterPackages ()
		{
			   // Prefixes use the slash-separated JNI form, the same form as the left side of
			   // every mapping entry. The first prefix is also the start of the seven prefixes
			   // after it. Each of those seven has its own converter and table, and the base table
			   // lists only classes that sit directly in the base package, such as EMDKManager,
			   // and none from its subpackages.
			   global::Android.Runtime.TypeManager.RegisterPackages (
			   new string[]{
					"com/symbol/emdk",
					"com/symbol/emdk/barcode",
					"com/symbol/emdk/notification",
					"com/symbol/emdk/personalshopper",
					"com/symbol/emdk/sam",
					"com/symbol/emdk/scanandpair",
					"com/symbol/emdk/serialcomm",
					"com/symbol/emdk/simulscan"},
			   	new Converter<string, Type>[]{
			   		new Converter<string, Type>(__TypeRegistrations.lookup_com_symbol_emdk_package),
						new Converter<string, Type>(__TypeRegistrations.lookup_com_symbol_emdk_barcode_package),
						new Converter<string, Type>(__TypeRegistrations.lookup_com_symbol_emdk_notification_package),
						new Converter<string, Type>(__TypeRegistrations.lookup_com_symbol_emdk_personalshopper_package),
						new Converter<string, Type>(__TypeRegistrations.lookup_com_symbol_emdk_sam_package),
						new Converter<string, Type>(__TypeRegistrations.lookup_com_symbol_emdk_scanandpair_package),
						new Converter<string, Type>(__TypeRegistrations.lookup_com_symbol_emdk_serialcomm_package),
						new Converter<string, Type>(__TypeRegistrations.lookup_com_symbol_emdk_simulscan_package)
					});
		}

		/// <summary>
		/// Cache for the base package's table. It stays null until lookup_com_symbol_emdk_package
		/// first runs. From then on it holds the 13 entries assigned there, and no shown code sets
		/// it back to null.
		/// </summary>
		static string[] package_com_symbol_emdk_mappings;

		/// <summary>
		/// Converter registered for the base package prefix. Takes the Java class name in JNI form
		/// and returns the managed Type mapped to it. It returns null when no entry matches, or
		/// when the mapped managed name does not resolve to a loaded type.
		/// </summary>
		static Type lookup_com_symbol_emdk_package (string klass)
		{
			// Builds the table lazily: the array is created on the first call and reused by later
			// calls. A package whose classes are never looked up never allocates its table. Every
			// other package lookup in this class follows the same pattern with its own field.
			if (package_com_symbol_emdk_mappings == null) {
				// Each entry is "JavaName:ManagedName". On the Java side, '$' separates a nested
				// class from its outer class. On the managed side, '/' does the same. For example,
				// "com/symbol/emdk/EMDKManager$StatusData" pairs with
				// "Symbol.XamarinEMDK.EMDKManager/StatusData". Entries are listed in
				// case-insensitive alphabetical order of the Java name, so place a new entry in
				// that order to match the rest of the table.
				package_com_symbol_emdk_mappings = new string[]{
					"com/symbol/emdk/EMDKBase:Symbol.XamarinEMDK.EMDKBase",
					"com/symbol/emdk/EMDKException:Symbol.XamarinEMDK.EMDKException",
					"com/symbol/emdk/EMDKManager:Symbol.XamarinEMDK.EMDKManager",
					"com/symbol/emdk/EMDKManager$FEATURE_TYPE:Symbol.XamarinEMDK.EMDKManager/FEATURE_TYPE",
					"com/symbol/emdk/EMDKManager$StatusData:Symbol.XamarinEMDK.EMDKManager/StatusData",
					"com/symbol/emdk/EMDKResults:Symbol.XamarinEMDK.EMDKResults",
					"com/symbol/emdk/EMDKResults$EXTENDED_STATUS_CODE:Symbol.XamarinEMDK.EMDKResults/EXTENDED_STATUS_CODE",
					"com/symbol/emdk/EMDKResults$STATUS_CODE:Symbol.XamarinEMDK.EMDKResults/STATUS_CODE",
					"com/symbol/emdk/ProfileManager:Symbol.XamarinEMDK.ProfileManager",
					"com/symbol/emdk/ProfileManager$PROFILE_FLAG:Symbol.XamarinEMDK.ProfileManager/PROFILE_FLAG",
					"com/symbol/emdk/ProfileManager$ResultData:Symbol.XamarinEMDK.ProfileManager/ResultData",
					"com/symbol/emdk/VersionManager:Symbol.XamarinEMDK.VersionManager",
					"com/symbol/emdk/VersionManager$VERSION_TYPE:Symbol.XamarinEMDK.VersionManager/VERSION_TYPE",
				};
			}

			// By this point the field cannot be null, because the branch above assigned it if it
			// was. The search and the type resolution are left to Lookup, which every package
			// shares.
			return Lookup (package_com_symbol_emdk_mappings, klass);
		}

		/// <summary>
		/// Cache for the barcode package's table, which is the largest in this class. It is null
		/// until the first barcode lookup and is then reused in the same way as the base package's
		/// field.
		/// </summary>
		static string[] package_com_symbol_emdk_barcode_mappings;
		
		/// <summary>
		/// Converter for the barcode package. Managed names here do not always repeat the Java
		/// simple name. Scanner$TriggerType maps to Scanner/TriggerTypes, and
		/// ScannerConfig$DecoderParams maps to ScannerConfig/DecoderParameters. The managed name
		/// therefore cannot be derived from the Java name by a string rule, and the table entry is
		/// the only source for it.
		/// </summary>
		static Type lookup_com_symbol_emdk_barcode_package (string klass)
		{
			// Same lazy build as the other packages. The array literal is evaluated only when the
			// field is still null.
			if (package_com_symbol_emdk_barcode_mappings == null) {
				// Nesting reaches four levels.
				// ScannerConfig$ReaderParams$ReaderSpecific$ImagerSpecific$PresentationModeParams
				// maps to
				// ScannerConfig/ReaderParameters/ReaderSpecifics/ImagerSpecifics/PresentationModeParams:
				// each '$' matches one '/', though the segment names differ. The order ignores
				// case. ScannerConfig$AimingPattern comes before ScannerConfig$AimType because 'i'
				// precedes 't', even though ordinal order would put uppercase 'T' first. Likewise
				// MICRE13B precedes MicroPdf, because 'e' precedes 'o'.
				package_com_symbol_emdk_barcode_mappings = new string[]{
					"com/symbol/emdk/barcode/BarcodeManager:Symbol.XamarinEMDK.Barcode.BarcodeManager",
					"com/symbol/emdk/barcode/BarcodeManager$ConnectionState:Symbol.XamarinEMDK.Barcode.BarcodeManager/ConnectionState",
					"com/symbol/emdk/barcode/BarcodeManager$DeviceIdentifier:Symbol.XamarinEMDK.Barcode.BarcodeManager/DeviceIdentifier",
					"com/symbol/emdk/barcode/InterfaceConfig:Symbol.XamarinEMDK.Barcode.InterfaceConfig",
					"com/symbol/emdk/barcode/ScanDataCollection:Symbol.XamarinEMDK.Barcode.ScanDataCollection",
					"com/symbol/emdk/barcode/ScanDataCollection$LabelType:Symbol.XamarinEMDK.Barcode.ScanDataCollection/LabelType",
					"com/symbol/emdk/barcode/ScanDataCollection$ScanData:Symbol.XamarinEMDK.Barcode.ScanDataCollection/ScanData",
					"com/symbol/emdk/barcode/Scanner:Symbol.XamarinEMDK.Barcode.Scanner",
					"com/symbol/emdk/barcode/Scanner$TriggerType:Symbol.XamarinEMDK.Barcode.Scanner/TriggerTypes",
					"com/symbol/emdk/barcode/ScannerConfig:Symbol.XamarinEMDK.Barcode.ScannerConfig",
					"com/symbol/emdk/barcode/ScannerConfig$AdaptiveScanning:Symbol.XamarinEMDK.Barcode.ScannerConfig/AdaptiveScanning",
					"com/symbol/emdk/barcode/ScannerConfig$AimingPattern:Symbol.XamarinEMDK.Barcode.ScannerConfig/AimingPattern",
					"com/symbol/emdk/barcode/ScannerConfig$AimType:Symbol.XamarinEMDK.Barcode.ScannerConfig/AimType",
					"com/symbol/emdk/barcode/ScannerConfig$AudioStreamType:Symbol.XamarinEMDK.Barcode.ScannerConfig/AudioStreamType",
					"com/symbol/emdk/barcode/ScannerConfig$AutoCharacterSetFailureOption:Symbol.XamarinEMDK.Barcode.ScannerConfig/AutoCharacterSetFailureOption",
					"com/symbol/emdk/barcode/ScannerConfig$AutoCharacterSetPreference:Symbol.XamarinEMDK.Barcode.ScannerConfig/AutoCharacterSetPreference",
					"com/symbol/emdk/barcode/ScannerConfig$BeamWidth:Symbol.XamarinEMDK.Barcode.ScannerConfig/BeamWidth",
					"com/symbol/emdk/barcode/ScannerConfig$BooklandFormat:Symbol.XamarinEMDK.Barcode.ScannerConfig/BooklandFormat",
					"com/symbol/emdk/barcode/ScannerConfig$CharacterSet:Symbol.XamarinEMDK.Barcode.ScannerConfig/CharacterSet",
					"com/symbol/emdk/barcode/ScannerConfig$CheckDigit:Symbol.XamarinEMDK.Barcode.ScannerConfig/CheckDigit",
					"com/symbol/emdk/barcode/ScannerConfig$CheckDigitScheme:Symbol.XamarinEMDK.Barcode.ScannerConfig/CheckDigitScheme",
					"com/symbol/emdk/barcode/ScannerConfig$CheckDigitType:Symbol.XamarinEMDK.Barcode.ScannerConfig/CheckDigitType",
					"com/symbol/emdk/barcode/ScannerConfig$CodeIdType:Symbol.XamarinEMDK.Barcode.ScannerConfig/CodeIdType",
					"com/symbol/emdk/barcode/ScannerConfig$CouponReport:Symbol.XamarinEMDK.Barcode.ScannerConfig/CouponReport",
					"com/symbol/emdk/barcode/ScannerConfig$DecodeAudioFeedbackMode:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecodeAudioFeedbackMode",
					"com/symbol/emdk/barcode/ScannerConfig$DecodeLEDFeedbackMode:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecodeLEDFeedbackMode",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$AustralianPostal:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/AustralianPostalDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$Aztec:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/AztecDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$BaseDecoder:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/BaseDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$CanadianPostal:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/CanadianPostalDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$Chinese2of5:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/Chinese2of5Decoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$CodaBar:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/CodaBarDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$Code11:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/Code11Decoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$Code128:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/Code128Decoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$Code39:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/Code39Decoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$Code93:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/Code93Decoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$CompositeAB:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/CompositeABDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$CompositeC:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/CompositeCDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$D2of5:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/D2of5Decoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$DataMatrix:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/DataMatrixDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$DotCode:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/DotCodeDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$DutchPostal:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/DutchPostalDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$Ean13:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/Ean13Decoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$Ean8:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/Ean8Decoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$FinnishPostal4S:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/FinnishPostal4SDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$GridMatrix:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/GridMatrixDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$Gs1Databar:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/Gs1DatabarDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$Gs1DatabarExp:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/Gs1DatabarExpDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$Gs1DatabarLim:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/Gs1DatabarLimDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$Gs1Datamatrix:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/Gs1DatamatrixDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$Gs1QrCode:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/Gs1QrCodeDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$HanXin:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/HanXinDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$I2of5:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/I2of5Decoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$JapanesePostal:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/JapanesePostalDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$Korean3of5:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/Korean3of5Decoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$MailMark:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/MailMarkDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$Matrix2of5:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/Matrix2of5Decoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$MaxiCode:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/MaxiCodeDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$MICRE13B:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/MICRE13B",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$MicroPdf:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/MicroPdfDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$MicroQr:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/MicroQrDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$Msi:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/MsiDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$OcrA:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/OcrAParams",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$OcrB:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/OcrBParams",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$Pdf417:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/Pdf417Decoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$QrCode:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/QrCodeDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$Signature:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/SignatureDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$Tlc39:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/Tlc39Decoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$TriOptic39:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/TriOptic39Decoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$UkPostal:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/UkPostalDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$Upca:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/UpcaDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$Upce0:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/Upce0Decoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$Upce1:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/Upce1Decoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$UpcEanParams:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/UpcEanParameters",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$Us4State:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/Us4StateDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$Us4StateFics:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/Us4StateFicsDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$USCurrency:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/USCurrency",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$UsPlanet:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/UsPlanetDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DecoderParams$UsPostNet:Symbol.XamarinEMDK.Barcode.ScannerConfig/DecoderParameters/UsPostNetDecoder",
					"com/symbol/emdk/barcode/ScannerConfig$DotCodeInverse:Symbol.XamarinEMDK.Barcode.ScannerConfig/DotCodeInverse",
					"com/symbol/emdk/barcode/ScannerConfig$DotCodeMirror:Symbol.XamarinEMDK.Barcode.ScannerConfig/DotCodeMirror",
					"com/symbol/emdk/barcode/ScannerConfig$DpmIlluminationControl:Symbol.XamarinEMDK.Barcode.ScannerConfig/DpmIlluminationControl",
					"com/symbol/emdk/barcode/ScannerConfig$DpmModes:Symbol.XamarinEMDK.Barcode.ScannerConfig/DpmModes",
					"com/symbol/emdk/barcode/ScannerConfig$GridMatrixInverse:Symbol.XamarinEMDK.Barcode.ScannerConfig/GridMatrixInverse",
					"com/symbol/emdk/barcode/ScannerConfig$GridMatrixMirror:Symbol.XamarinEMDK.Barcode.ScannerConfig/GridMatrixMirror",
					"com/symbol/emdk/barcode/ScannerConfig$GS1LimitedSecurityLevel:Symbol.XamarinEMDK.Barcode.ScannerConfig/GS1LimitedSecurityLevel",
					"com/symbol/emdk/barcode/ScannerConfig$HanXinInverse:Symbol.XamarinEMDK.Barcode.ScannerConfig/HanXinInverse",
					"com/symbol/emdk/barcode/ScannerConfig$IlluminationMode:Symbol.XamarinEMDK.Barcode.ScannerConfig/IlluminationMode",
					"com/symbol/emdk/barcode/ScannerConfig$InterfaceParams:Symbol.XamarinEMDK.Barcode.ScannerConfig/InterfaceParams",
					"com/symbol/emdk/barcode/ScannerConfig$Inverse1DMode:Symbol.XamarinEMDK.Barcode.ScannerConfig/Inverse1DMode",
					"com/symbol/emdk/barcode/ScannerConfig$InverseOcr:Symbol.XamarinEMDK.Barcode.ScannerConfig/InverseOcr",
					"com/symbol/emdk/barcode/ScannerConfig$Isbt128ContactMode:Symbol.XamarinEMDK.Barcode.ScannerConfig/Isbt128ConcatMode",
					"com/symbol/emdk/barcode/ScannerConfig$LcdMode:Symbol.XamarinEMDK.Barcode.ScannerConfig/LcdMode",
					"com/symbol/emdk/barcode/ScannerConfig$LinearSecurityLevel:Symbol.XamarinEMDK.Barcode.ScannerConfig/LinearSecurityLevel",
					"com/symbol/emdk/barcode/ScannerConfig$MultiBarcodeParams:Symbol.XamarinEMDK.Barcode.ScannerConfig/MultiBarcodeParameters",
					"com/symbol/emdk/barcode/ScannerConfig$OcrAVariant:Symbol.XamarinEMDK.Barcode.ScannerConfig/OcrAVariant",
					"com/symbol/emdk/barcode/ScannerConfig$OcrBVariant:Symbol.XamarinEMDK.Barcode.ScannerConfig/OcrBVariant",
					"com/symbol/emdk/barcode/ScannerConfig$OcrCheckDigitValidation:Symbol.XamarinEMDK.Barcode.ScannerConfig/OcrCheckDigitValidation",
					"com/symbol/emdk/barcode/ScannerConfig$OcrLines:Symbol.XamarinEMDK.Barcode.ScannerConfig/OcrLines",
					"com/symbol/emdk/barcode/ScannerConfig$OcrOrientation:Symbol.XamarinEMDK.Barcode.ScannerConfig/OcrOrientation",
					"com/symbol/emdk/barcode/ScannerConfig$OcrParams:Symbol.XamarinEMDK.Barcode.ScannerConfig/OcrParameters",
					"com/symbol/emdk/barcode/ScannerConfig$OneDQuietZoneLevel:Symbol.XamarinEMDK.Barcode.ScannerConfig/OneDQuietZoneLevel",
					"com/symbol/emdk/barcode/ScannerConfig$PairAfterScannerReboot:Symbol.XamarinEMDK.Barcode.ScannerConfig/PairAfterScannerReboot",
					"com/symbol/emdk/barcode/ScannerConfig$PickList:Symbol.XamarinEMDK.Barcode.ScannerConfig/PickList",
					"com/symbol/emdk/barcode/ScannerConfig$PicklistEx:Symbol.XamarinEMDK.Barcode.ScannerConfig/PicklistEx",
					"com/symbol/emdk/barcode/ScannerConfig$PoorQualityDecodeEffortLevel:Symbol.XamarinEMDK.Barcode.ScannerConfig/PoorQualityDecodeEffortLevel",
					"com/symbol/emdk/barcode/ScannerConfig$PowerMode:Symbol.XamarinEMDK.Barcode.ScannerConfig/PowerMode",
					"com/symbol/emdk/barcode/ScannerConfig$Preamble:Symbol.XamarinEMDK.Barcode.ScannerConfig/Preamble",
					"com/symbol/emdk/barcode/ScannerConfig$PresentationModeSensitivity:Symbol.XamarinEMDK.Barcode.ScannerConfig/PresentationModeSensitivity",
					"com/symbol/emdk/barcode/ScannerConfig$ReaderParams:Symbol.XamarinEMDK.Barcode.ScannerConfig/ReaderParameters",
					"com/symbol/emdk/barcode/ScannerConfig$ReaderParams$ReaderSpecific:Symbol.XamarinEMDK.Barcode.ScannerConfig/ReaderParameters/ReaderSpecifics",
					"com/symbol/emdk/barcode/ScannerConfig$ReaderParams$ReaderSpecific$CameraSpecific:Symbol.XamarinEMDK.Barcode.ScannerConfig/ReaderParameters/ReaderSpecifics/CameraSpecifics",
					"com/symbol/emdk/barcode/ScannerConfig$ReaderParams$ReaderSpecific$ContinuousRead:Symbol.XamarinEMDK.Barcode.ScannerConfig/ReaderParameters/ReaderSpecifics/ContinuousRead",
					"com/symbol/emdk/barcode/ScannerConfig$ReaderParams$ReaderSpecific$ImagerSpecific:Symbol.XamarinEMDK.Barcode.ScannerConfig/ReaderParameters/ReaderSpecifics/ImagerSpecifics",
					"com/symbol/emdk/barcode/ScannerConfig$ReaderParams$ReaderSpecific$ImagerSpecific$PresentationModeParams:Symbol.XamarinEMDK.Barcode.ScannerConfig/ReaderParameters/ReaderSpecifics/ImagerSpecifics/PresentationModeParams",
					"com/symbol/emdk/barcode/ScannerConfig$ReaderParams$ReaderSpecific$LaserSpecific:Symbol.XamarinEMDK.Barcode.ScannerConfig/ReaderParameters/ReaderSpecifics/LaserSpecifics",
					"com/symbol/emdk/barcode/ScannerConfig$ScanMode:Symbol.XamarinEMDK.Barcode.ScannerConfig/ScanMode",
					"com/symbol/emdk/barcode/ScannerConfig$ScanParams:Symbol.XamarinEMDK.Barcode.ScannerConfig/ScanParameters",
					"com/symbol/emdk/barcode/ScannerConfig$SceneDetectionQualifier:Symbol.XamarinEMDK.Barcode.ScannerConfig/SceneDetectionQualifier",
					"com/symbol/emdk/barcode/ScannerConfig$SecurityLevel:Symbol.XamarinEMDK.Barcode.ScannerConfig/SecurityLevel",
					"com/symbol/emdk/barcode/ScannerConfig$SignatureImageBitsPerPixel:Symbol.XamarinEMDK.Barcode.ScannerConfig/SignatureImageBitsPerPixel",
					"com/symbol/emdk/barcode/ScannerConfig$SignatureImageFormat:Symbol.XamarinEMDK.Barcode.ScannerConfig/SignatureImageFormat",
					"com/symbol/emdk/barcode/ScannerConfig$SkipOnUnSupported:Symbol.XamarinEMDK.Barcode.ScannerConfig/SkipOnUnSupported",
					"com/symbol/emdk/barcode/ScannerConfig$SupplementalMode:Symbol.XamarinEMDK.Barcode.ScannerConfig/SupplementalMode",
					"com/symbol/emdk/barcode/ScannerConfig$UccLinkMode:Symbol.XamarinEMDK.Barcode.ScannerConfig/UccLinkMode",
					"com/symbol/emdk/barcode/ScannerConfig$UdiParams:Symbol.XamarinEMDK.Barcode.ScannerConfig/UdiParameters",
					"com/symbol/emdk/barcode/ScannerConfig$VerifyCheckDigit:Symbol.XamarinEMDK.Barcode.ScannerConfig/VerifyCheckDigit",
					"com/symbol/emdk/barcode/ScannerConfig$ViewFinderMode:Symbol.XamarinEMDK.Barcode.ScannerConfig/ViewFinderMode",
					"com/symbol/emdk/barcode/ScannerException:Symbol.XamarinEMDK.Barcode.ScannerException",
					"com/symbol/emdk/barcode/ScannerInfo:Symbol.XamarinEMDK.Barcode.ScannerInfo",
					"com/symbol/emdk/barcode/ScannerInfo$ConnectionType:Symbol.XamarinEMDK.Barcode.ScannerInfo/ConnectionType",
					"com/symbol/emdk/barcode/ScannerInfo$DecoderType:Symbol.XamarinEMDK.Barcode.ScannerInfo/DecoderType",
					"com/symbol/emdk/barcode/ScannerInfo$DeviceType:Symbol.XamarinEMDK.Barcode.ScannerInfo/DeviceType",
					"com/symbol/emdk/barcode/ScannerResults:Symbol.XamarinEMDK.Barcode.ScannerResults",
					"com/symbol/emdk/barcode/StatusData:Symbol.XamarinEMDK.Barcode.StatusData",
					"com/symbol/emdk/barcode/StatusData$ScannerStates:Symbol.XamarinEMDK.Barcode.StatusData/ScannerStates",
					"com/symbol/emdk/barcode/TokenizedData:Symbol.XamarinEMDK.Barcode.TokenizedData",
					"com/symbol/emdk/barcode/TokenizedData$Keys:Symbol.XamarinEMDK.Barcode.TokenizedData/Keys",
					"com/symbol/emdk/barcode/TokenizedData$Token:Symbol.XamarinEMDK.Barcode.TokenizedData/Token",
				};
			}

			// A barcode Java class that has no entry in the table, for example a nested class not
			// listed above, gets null here. It gets no fallback type.
			return Lookup (package_com_symbol_emdk_barcode_mappings, klass);
		}

		/// <summary>
		/// Cache for the notification package's table. It is null until the first notification
		/// lookup and then holds the 13 entries assigned below.
		/// </summary>
		static string[] package_com_symbol_emdk_notification_mappings;
		
		/// <summary>
		/// Converter for the notification package. The Java class Notification maps to the managed
		/// NotificationConfig, and its nested Beep maps to NotificationConfig/Beeping. Lookups for
		/// those Java names therefore return types whose names differ from the Java side.
		/// </summary>
		static Type lookup_com_symbol_emdk_notification_package (string klass)
		{
			// Lazy build on first use, as in the other packages.
			if (package_com_symbol_emdk_notification_mappings == null) {
				// The managed namespace segment is capitalized as Notification, while the Java
				// package segment is lowercase notification. Both halves of each entry must be
				// spelled exactly as shown for a match.
				package_com_symbol_emdk_notification_mappings = new string[]{
					"com/symbol/emdk/notification/ConnectionType:Symbol.XamarinEMDK.Notification.ConnectionType",
					"com/symbol/emdk/notification/DeviceInfo:Symbol.XamarinEMDK.Notification.DeviceInfo",
					"com/symbol/emdk/notification/DeviceType:Symbol.XamarinEMDK.Notification.DeviceType",
					"com/symbol/emdk/notification/Notification:Symbol.XamarinEMDK.Notification.NotificationConfig",
					"com/symbol/emdk/notification/Notification$Beep:Symbol.XamarinEMDK.Notification.NotificationConfig/Beeping",
					"com/symbol/emdk/notification/Notification$BeepParams:Symbol.XamarinEMDK.Notification.NotificationConfig/BeepParams",
					"com/symbol/emdk/notification/Notification$LEDParams:Symbol.XamarinEMDK.Notification.NotificationConfig/LEDParams",
					"com/symbol/emdk/notification/Notification$VibrateParams:Symbol.XamarinEMDK.Notification.NotificationConfig/VibrateParams",
					"com/symbol/emdk/notification/NotificationDevice:Symbol.XamarinEMDK.Notification.NotificationDevice",
					"com/symbol/emdk/notification/NotificationException:Symbol.XamarinEMDK.Notification.NotificationException",
					"com/symbol/emdk/notification/NotificationManager:Symbol.XamarinEMDK.Notification.NotificationManager",
					"com/symbol/emdk/notification/NotificationManager$DeviceIdentifier:Symbol.XamarinEMDK.Notification.NotificationManager/DeviceIdentifier",
					"com/symbol/emdk/notification/NotificationResults:Symbol.XamarinEMDK.Notification.NotificationResults",
				};
			}

			// Returns the mapped Type, or null when the name is absent from this table.
			return Lookup (package_com_symbol_emdk_notification_mappings, klass);
		}

		/// <summary>
		/// Cache for the personalshopper package's table. It is null until its first lookup and
		/// then holds 14 entries.
		/// </summary>
		static string[] package_com_symbol_emdk_personalshopper_mappings;
		
		/// <summary>
		/// Converter for the personalshopper package. The Java class PersonalShopper maps to the
		/// managed PersonalShopperMgr, while the Cradle and Diagnostic classes keep their Java
		/// simple names on the managed side.
		/// </summary>
		static Type lookup_com_symbol_emdk_personalshopper_package (string klass)
		{
			// Lazy build on first use, as in the other packages.
			if (package_com_symbol_emdk_personalshopper_mappings == null) {
				// The managed namespace segment is PersonalShopper in mixed case, for the
				// lowercase Java package segment personalshopper. CradleConfig$CradleLocation is
				// the only nested class in this package.
				package_com_symbol_emdk_personalshopper_mappings = new string[]{
					"com/symbol/emdk/personalshopper/Cradle:Symbol.XamarinEMDK.PersonalShopper.Cradle",
					"com/symbol/emdk/personalshopper/CradleConfig:Symbol.XamarinEMDK.PersonalShopper.CradleConfig",
					"com/symbol/emdk/personalshopper/CradleConfig$CradleLocation:Symbol.XamarinEMDK.PersonalShopper.CradleConfig/CradleLocation",
					"com/symbol/emdk/personalshopper/CradleException:Symbol.XamarinEMDK.PersonalShopper.CradleException",
					"com/symbol/emdk/personalshopper/CradleInfo:Symbol.XamarinEMDK.PersonalShopper.CradleInfo",
					"com/symbol/emdk/personalshopper/CradleLedFlashInfo:Symbol.XamarinEMDK.PersonalShopper.CradleLedFlashInfo",
					"com/symbol/emdk/personalshopper/CradleResults:Symbol.XamarinEMDK.PersonalShopper.CradleResults",
					"com/symbol/emdk/personalshopper/Diagnostic:Symbol.XamarinEMDK.PersonalShopper.Diagnostic",
					"com/symbol/emdk/personalshopper/DiagnosticConfig:Symbol.XamarinEMDK.PersonalShopper.DiagnosticConfig",
					"com/symbol/emdk/personalshopper/DiagnosticData:Symbol.XamarinEMDK.PersonalShopper.DiagnosticData",
					"com/symbol/emdk/personalshopper/DiagnosticException:Symbol.XamarinEMDK.PersonalShopper.DiagnosticException",
					"com/symbol/emdk/personalshopper/DiagnosticParamId:Symbol.XamarinEMDK.PersonalShopper.DiagnosticParamId",
					"com/symbol/emdk/personalshopper/DiagnosticResults:Symbol.XamarinEMDK.PersonalShopper.DiagnosticResults",
					"com/symbol/emdk/personalshopper/PersonalShopper:Symbol.XamarinEMDK.PersonalShopper.PersonalShopperMgr",
				};
			}

			// Resolution goes through the shared Lookup. Null comes back for an unlisted class.
			return Lookup (package_com_symbol_emdk_personalshopper_mappings, klass);
		}

		/// <summary>
		/// Cache for the sam package's table, the smallest in this class at five entries. It is
		/// null until the first sam lookup.
		/// </summary>
		static string[] package_com_symbol_emdk_sam_mappings;
		
		/// <summary>
		/// Converter for the sam package. Class names such as SAMManager keep their uppercase form
		/// on the managed side, but the namespace segment changes from the Java sam to the managed
		/// Sam.
		/// </summary>
		static Type lookup_com_symbol_emdk_sam_package (string klass)
		{
			// Lazy build on first use, as in the other packages.
			if (package_com_symbol_emdk_sam_mappings == null) {
				// None of these five entries has a nested class, so no managed name here contains
				// '/'.
				package_com_symbol_emdk_sam_mappings = new string[]{
					"com/symbol/emdk/sam/SAM:Symbol.XamarinEMDK.Sam.SAM",
					"com/symbol/emdk/sam/SAMException:Symbol.XamarinEMDK.Sam.SAMException",
					"com/symbol/emdk/sam/SAMManager:Symbol.XamarinEMDK.Sam.SAMManager",
					"com/symbol/emdk/sam/SAMResults:Symbol.XamarinEMDK.Sam.SAMResults",
					"com/symbol/emdk/sam/SAMType:Symbol.XamarinEMDK.Sam.SAMType",
				};
			}

			// Returns the mapped Type, or null for an unlisted class.
			return Lookup (package_com_symbol_emdk_sam_mappings, klass);
		}

		/// <summary>
		/// Cache for the scanandpair package's table. It is null until the first lookup and then
		/// holds 12 entries.
		/// </summary>
		static string[] package_com_symbol_emdk_scanandpair_mappings;
		
		/// <summary>
		/// Converter for the scanandpair package. Several nested names are expanded on the managed
		/// side: BluetoothInfo becomes BluetoothInformation, ScanInfo becomes ScanInformation, and
		/// NotificationType becomes NotificationTypes. TriggerType keeps its Java name here, unlike
		/// in the barcode table.
		/// </summary>
		static Type lookup_com_symbol_emdk_scanandpair_package (string klass)
		{
			// Lazy build on first use, as in the other packages.
			if (package_com_symbol_emdk_scanandpair_mappings == null) {
				// StatusData also appears in the barcode table under a different Java package and
				// a different managed namespace. Each table is searched alone, so the two entries
				// cannot be confused with each other.
				package_com_symbol_emdk_scanandpair_mappings = new string[]{
					"com/symbol/emdk/scanandpair/ScanAndPairConfig:Symbol.XamarinEMDK.ScanAndPair.ScanAndPairConfig",
					"com/symbol/emdk/scanandpair/ScanAndPairConfig$BluetoothInfo:Symbol.XamarinEMDK.ScanAndPair.ScanAndPairConfig/BluetoothInformation",
					"com/symbol/emdk/scanandpair/ScanAndPairConfig$DeviceIdentifier:Symbol.XamarinEMDK.ScanAndPair.ScanAndPairConfig/DeviceIdentifier",
					"com/symbol/emdk/scanandpair/ScanAndPairConfig$NotificationType:Symbol.XamarinEMDK.ScanAndPair.ScanAndPairConfig/NotificationTypes",
					"com/symbol/emdk/scanandpair/ScanAndPairConfig$ScanDataType:Symbol.XamarinEMDK.ScanAndPair.ScanAndPairConfig/ScanDataType",
					"com/symbol/emdk/scanandpair/ScanAndPairConfig$ScanInfo:Symbol.XamarinEMDK.ScanAndPair.ScanAndPairConfig/ScanInformation",
					"com/symbol/emdk/scanandpair/ScanAndPairConfig$TriggerType:Symbol.XamarinEMDK.ScanAndPair.ScanAndPairConfig/TriggerType",
					"com/symbol/emdk/scanandpair/ScanAndPairException:Symbol.XamarinEMDK.ScanAndPair.ScanAndPairException",
					"com/symbol/emdk/scanandpair/ScanAndPairManager:Symbol.XamarinEMDK.ScanAndPair.ScanAndPairManager",
					"com/symbol/emdk/scanandpair/ScanAndPairResults:Symbol.XamarinEMDK.ScanAndPair.ScanAndPairResults",
					"com/symbol/emdk/scanandpair/StatusData:Symbol.XamarinEMDK.ScanAndPair.StatusData",
					"com/symbol/emdk/scanandpair/StatusData$ScanAndPairStates:Symbol.XamarinEMDK.ScanAndPair.StatusData/ScanAndPairStates",
				};
			}

			// Returns the mapped Type, or null for an unlisted class.
			return Lookup (package_com_symbol_emdk_scanandpair_mappings, klass);
		}

		/// <summary>
		/// Cache for the serialcomm package's table. It is null until the first lookup and then
		/// holds 12 entries.
		/// </summary>
		static string[] package_com_symbol_emdk_serialcomm_mappings;
		
		/// <summary>
		/// Converter for the serialcomm package. Two Java classes map to similarly named managed
		/// types: SerialComm maps to SerialCommMgr, and SerialCommManager maps to SerialCommMgrEX.
		/// Each Java name has its own entry, so a lookup for one never returns the other's type.
		/// </summary>
		static Type lookup_com_symbol_emdk_serialcomm_package (string klass)
		{
			// Lazy build on first use, as in the other packages.
			if (package_com_symbol_emdk_serialcomm_mappings == null) {
				// The nested configuration names partly change: FlowControlMode becomes
				// FlowControlModes, while BaudRates, DataBits, ParityBits and StopBits keep the
				// Java spelling.
				package_com_symbol_emdk_serialcomm_mappings = new string[]{
					"com/symbol/emdk/serialcomm/SerialComm:Symbol.XamarinEMDK.SerialComm.SerialCommMgr",
					"com/symbol/emdk/serialcomm/SerialComm$ControlSignal:Symbol.XamarinEMDK.SerialComm.SerialCommMgr/ControlSignal",
					"com/symbol/emdk/serialcomm/SerialCommConfig:Symbol.XamarinEMDK.SerialComm.SerialCommConfig",
					"com/symbol/emdk/serialcomm/SerialCommConfig$BaudRates:Symbol.XamarinEMDK.SerialComm.SerialCommConfig/BaudRates",
					"com/symbol/emdk/serialcomm/SerialCommConfig$DataBits:Symbol.XamarinEMDK.SerialComm.SerialCommConfig/DataBits",
					"com/symbol/emdk/serialcomm/SerialCommConfig$FlowControlMode:Symbol.XamarinEMDK.SerialComm.SerialCommConfig/FlowControlModes",
					"com/symbol/emdk/serialcomm/SerialCommConfig$ParityBits:Symbol.XamarinEMDK.SerialComm.SerialCommConfig/ParityBits",
					"com/symbol/emdk/serialcomm/SerialCommConfig$StopBits:Symbol.XamarinEMDK.SerialComm.SerialCommConfig/StopBits",
					"com/symbol/emdk/serialcomm/SerialCommException:Symbol.XamarinEMDK.SerialComm.SerialCommException",
					"com/symbol/emdk/serialcomm/SerialCommManager:Symbol.XamarinEMDK.SerialComm.SerialCommMgrEX",
					"com/symbol/emdk/serialcomm/SerialCommResults:Symbol.XamarinEMDK.SerialComm.SerialCommResults",
					"com/symbol/emdk/serialcomm/SerialPortInfo:Symbol.XamarinEMDK.SerialComm.SerialPortInfo",
				};
			}

			// Returns the mapped Type, or null for an unlisted class.
			return Lookup (package_com_symbol_emdk_serialcomm_mappings, klass);
		}

		/// <summary>
		/// Cache for the simulscan package's table. It is null until the first lookup and then
		/// holds 21 entries.
		/// </summary>
		static string[] package_com_symbol_emdk_simulscan_mappings;
		
		/// <summary>
		/// Converter for the simulscan package. Here every managed simple name matches its Java
		/// simple name. Only the namespace changes, from the Java simulscan to the managed
		/// SimulScan.
		/// </summary>
		static Type lookup_com_symbol_emdk_simulscan_package (string klass)
		{
			// Lazy build on first use, as in the other packages.
			if (package_com_symbol_emdk_simulscan_mappings == null) {
				// Three classes carry nested types: SimulScanManager$DeviceIdentifier,
				// SimulScanReaderInfo$DeviceType, and the two nested in SimulScanStatusData.
				// DeviceIdentifier and DeviceType also appear in other packages' tables under
				// their own outer types.
				package_com_symbol_emdk_simulscan_mappings = new string[]{
					"com/symbol/emdk/simulscan/RegionType:Symbol.XamarinEMDK.SimulScan.RegionType",
					"com/symbol/emdk/simulscan/SimulScanConfig:Symbol.XamarinEMDK.SimulScan.SimulScanConfig",
					"com/symbol/emdk/simulscan/SimulScanData:Symbol.XamarinEMDK.SimulScan.SimulScanData",
					"com/symbol/emdk/simulscan/SimulScanElement:Symbol.XamarinEMDK.SimulScan.SimulScanElement",
					"com/symbol/emdk/simulscan/SimulScanException:Symbol.XamarinEMDK.SimulScan.SimulScanException",
					"com/symbol/emdk/simulscan/SimulScanGroup:Symbol.XamarinEMDK.SimulScan.SimulScanGroup",
					"com/symbol/emdk/simulscan/SimulScanManager:Symbol.XamarinEMDK.SimulScan.SimulScanManager",
					"com/symbol/emdk/simulscan/SimulScanManager$DeviceIdentifier:Symbol.XamarinEMDK.SimulScan.SimulScanManager/DeviceIdentifier",
					"com/symbol/emdk/simulscan/SimulScanMultiTemplate:Symbol.XamarinEMDK.SimulScan.SimulScanMultiTemplate",
					"com/symbol/emdk/simulscan/SimulScanReader:Symbol.XamarinEMDK.SimulScan.SimulScanReader",
					"com/symbol/emdk/simulscan/SimulScanReaderInfo:Symbol.XamarinEMDK.SimulScan.SimulScanReaderInfo",
					"com/symbol/emdk/simulscan/SimulScanReaderInfo$DeviceType:Symbol.XamarinEMDK.SimulScan.SimulScanReaderInfo/DeviceType",
					"com/symbol/emdk/simulscan/SimulScanRegion:Symbol.XamarinEMDK.SimulScan.SimulScanRegion",
					"com/symbol/emdk/simulscan/SimulScanResults:Symbol.XamarinEMDK.SimulScan.SimulScanResults",
					"com/symbol/emdk/simulscan/SimulScanStatusData:Symbol.XamarinEMDK.SimulScan.SimulScanStatusData",
					"com/symbol/emdk/simulscan/SimulScanStatusData$ExtendedStatus:Symbol.XamarinEMDK.SimulScan.SimulScanStatusData/ExtendedStatus",
					"com/symbol/emdk/simulscan/SimulScanStatusData$SimulScanStatus:Symbol.XamarinEMDK.SimulScan.SimulScanStatusData/SimulScanStatus",
					"com/symbol/emdk/simulscan/SimulScanTemplate:Symbol.XamarinEMDK.SimulScan.SimulScanTemplate",
					"com/symbol/emdk/simulscan/SimulScanTemplateElement:Symbol.XamarinEMDK.SimulScan.SimulScanTemplateElement",
					"com/symbol/emdk/simulscan/SimulScanTemplateGroup:Symbol.XamarinEMDK.SimulScan.SimulScanTemplateGroup",
					"com/symbol/emdk/simulscan/SimulScanTemplateRegion:Symbol.XamarinEMDK.SimulScan.SimulScanTemplateRegion",
				};
			}

			// Returns the mapped Type, or null for an unlisted class.
			return Lookup (package_com_symbol_emdk_simulscan_mappings, klass);
		}

		/// <summary>
		/// Shared resolver used by all eight package lookups. Resolution takes two steps: the
		/// name-to-name match in the given table, then loading the managed type by its name. Either
		/// step can yield null, and the caller cannot tell which step failed.
		/// </summary>
		static Type Lookup (string[] mappings, string javaType)
		{
			// LookupTypeMapping searches the given table for javaType and returns the managed-name
			// string, or null when no entry matches. For example, "com/symbol/emdk/sam/SAMType" in
			// the sam table yields "Symbol.XamarinEMDK.Sam.SAMType".
			var t = TypeManager.LookupTypeMapping (mappings, javaType);

			// The null check is needed because Type.GetType throws ArgumentNullException when
			// given null. For a non-null name, Type.GetType returns null when it finds no type by
			// that name, so a mapped but unresolvable name also ends as null for the caller.
			return t == null ? null : Type.GetType (t);
		}
	}
}
