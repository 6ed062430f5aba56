/*
 * Integer codes passed by value to the native library: face attribute keys, categorical face
 * values, and a constraint check's good, warn or error outcome.
 */
namespace Dfx.Sdk {
	internal enum FaceAttribute {
		SEX_ASSIGNED_AT_BIRTH = 1,
		AGE_YEARS = 2,
		HEIGHT_CM = 3,
		WEIGHT_KG = 4,
		SMOKER = 5,
		HYPERTENSIVE = 6,
		BLOOD_PRESSURE_MEDICATION = 7,
		DIABETES = 8,
    }

		internal enum FaceValue {
		SEX_NOT_PROVIDED = 1,
		SEX_ASSIGNED_MALE_AT_BIRTH = 2,
		SEX_ASSIGNED_FEMALE_AT_BIRTH = 3,
		DIABETES_NONE = 4,
		DIABETES_TYPE1 = 5,
		DIABETES_TYPE2 = 6,
    }

	public enum ConstraintResult {
		GOOD = 0,
		WARN = 1,
		ERROR = 2,
	}
}
