namespace Dfx.Sdk
{
    /// <summary>
    /// - <see cref="Basic"/>
    /// - <see cref="Medical"/>
    /// - <see cref="Diabetes"/>
    /// - <see cref="SexAssignedAtBirth"/>
    /// </summary>
    public static class UserInformation
    {
        /// <summary>
        /// Basic user data. SexAssignedAtBirth, Age (year), Height (cm), and Weight (kg).
        /// </summary>
        public enum Basic
        {
            /// <summary>
            /// <see cref="SexAssignedAtBirth"/>
            /// </summary>
            SexAssignedAtBirth = 1,

            /// <summary>
            /// Age in years.
            /// </summary>
            AgeInYears = 2,

            /// <summary>
            /// Height in cm.
            /// </summary>
            HeightInCm = 3,

            /// <summary>
            /// Weight in kg.
            /// </summary>
            WeightInKg = 4
        };

        /// <summary>
        /// Medical history - whether the user is a smoker, took medication for hypertension, diabetes.
        /// </summary>
        public enum Medical
        {
            /// <summary>
            /// IsSmoker.
            /// </summary>
            IsSmoker = 5,

            /// <summary>
            /// Is IsHypertensive.
            /// </summary>
            IsHypertensive = 6,

            /// <summary>
            /// Is TakesBloodPressureMedication.
            /// </summary>
            TakesBloodPressureMedication = 7,

            /// <summary>
            /// Is Diabetes.
            /// </summary>
            Diabetes = 8
        };

        /// <summary>
        /// Diabetes status.
        /// </summary>
        public enum Diabetes
        {
            /// <summary>
            /// No Diabetes
            /// </summary>
            None = 4,
            /// <summary>
            /// Type 1 Diabetes
            /// </summary>
            Type1,
            /// <summary>
            /// Type 2 Diabetes
            /// </summary>
            Type2
        };

        /// <summary>
        /// SexAssignedAtBirth:
        ///   - NotProvided
        ///   - Male
        ///   - Female
        /// </summary>
        public enum SexAssignedAtBirth
        {
            /// <summary>
            /// Not provided.
            /// </summary>
            NotProvided = 1,

            /// <summary>
            /// Male. 
            /// </summary>
            Male,

            /// <summary>
            /// Female.
            /// </summary>
            Female
        };
    }
}
