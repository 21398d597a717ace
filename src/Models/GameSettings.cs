using System;
using System.Runtime.Serialization;
using Assets.Scripts.Core.Extension;
using Assets.Scripts.Core.Helper;
using Newtonsoft.Json;

namespace Assets.Scripts.Models {
    /// <summary>
    /// Model class for game settings logic.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class GameSettings : IEquatable<GameSettings>, IComparable<GameSettings> {
        #region Constants

        /// <summary>
        /// The settings type constant.
        /// </summary>
        public const string SettingsType = "GameSettings";

        #endregion

        #region Public Fields

        /// <summary>
        /// Indicates whether music is enabled.
        /// </summary>
        [DataMember]
        public readonly bool MusicEnabled;

        /// <summary>
        /// Indicates whether sfx is enabled.
        /// </summary>
        [DataMember]
        public readonly bool SfxEnabled;

        /// <summary>
        /// Indicates whether vibration is enabled.
        /// </summary>
        [DataMember]
        public readonly bool VibrationEnabled;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GameSettings" /> class.
        /// </summary>
        /// <param name="musicEnabled">if set to <c>true</c> [music enabled].</param>
        /// <param name="sfxEnabled">if set to <c>true</c> [SFX enabled].</param>
        /// <param name="vibrationEnabled">if set to <c>true</c> [vibration enabled].</param>
        [JsonConstructor]
        public GameSettings(bool musicEnabled, bool sfxEnabled, bool vibrationEnabled) {
            // The fields are readonly and set only here, so an instance never changes after
            // construction.
            MusicEnabled = musicEnabled;
            SfxEnabled = sfxEnabled;
            VibrationEnabled = vibrationEnabled;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GameSettings" /> class.
        /// </summary>
        /// <param name="copy">The copy.</param>
        public GameSettings(GameSettings copy) : this(copy.MusicEnabled, copy.SfxEnabled, copy.VibrationEnabled) {
        }

        #endregion

        #region OVERRIDES

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode() {
            // Hashes the same three flags Equals compares, so equal settings produce equal hash
            // codes.
            return Objects.ValueTypeHashCode(MusicEnabled, SfxEnabled, VibrationEnabled);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object other) {
            // Null or an object of another type reaches the null check in Equals(GameSettings) and
            // gives false.
            return Equals(other as GameSettings);
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString() {
            return this.ToJson();
        }

        #endregion

        #region IEquatable IMPLEMENTATION(s)

        /// <summary>
        /// Determines whether the specified <see cref="GameSettings" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="GameSettings" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="GameSettings" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(GameSettings other) {
            if (ReferenceEquals(this, other)) {
                return true;
            }

            if (ReferenceEquals(other, null)) {
                return false;
            }

            // All three flags must match. This matches CompareTo returning 0 for any two non-null
            // instances.
            return other.MusicEnabled == MusicEnabled && other.SfxEnabled == SfxEnabled &&
                   VibrationEnabled == other.VibrationEnabled;
        }

        #endregion

        #region IComparable IMPLEMENTATION(s)

        /// <summary>
        /// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <returns>
        /// A value that indicates the relative order of the objects being compared.
        /// </returns>
        public int CompareTo(GameSettings other) {
            if (ReferenceEquals(this, other)) {
                return 0;
            }
            if (ReferenceEquals(other, null)) {
                // A null other yields 1, so a non-null settings object sorts after null.
                // Button.CompareTo uses the opposite sign.
                return 1;
            }
            // Fields are compared in priority order: music, then sfx, then vibration.
            // bool.CompareTo puts false before true. For example, (false, true, true) sorts before
            // (true, false, false) because music decides first.
            var result = MusicEnabled.CompareTo(other.MusicEnabled);
            if (result != 0) {
                return result;
            }
            result = SfxEnabled.CompareTo(other.SfxEnabled);
            if (result != 0) {
                return result;
            }
            // Reached only when music and sfx match, so vibration alone decides the result.
            return VibrationEnabled.CompareTo(other.VibrationEnabled);
        }

        #endregion

        #region Builder

        /// <summary>
        /// Builder class for <see cref="GameSettings" /> model.
        /// </summary>
        public sealed class GameSettingsBuilder {
            #region Private Property(s)

            /// <summary>
            /// Indicates whether music is enabled.
            /// </summary>
            private bool _musicEnabled;

            /// <summary>
            /// Indicates whether sfx is enabled.
            /// </summary>
            private bool _sfxEnabled;

            /// <summary>
            /// Indicates whether vibration is enabled.
            /// </summary>
            private bool _vibrationEnabled;

            #endregion

            #region Public Method(s)

            /// <summary>
            /// Sets the game setting.
            /// </summary>
            /// <param name="gameSettings">The game settings.</param>
            /// <returns>An instance of GameSettingsBuilder class.</returns>
            /// <exception cref="System.ArgumentNullException">gameSettings</exception>
            public GameSettingsBuilder WithGameSettings(GameSettings gameSettings) {
                // Throws before any field is touched, so the builder keeps its earlier values when
                // given null.
                if (gameSettings == null) {
                    throw new ArgumentNullException(nameof(gameSettings));
                }

                // Overwrites all three flags, including values set by earlier With calls. Call
                // this first and then the single-flag setters to override individual flags.
                return WithMusicEnabled(gameSettings.MusicEnabled)
                    .WithSfxEnabled(gameSettings.SfxEnabled)
                    .WithVibrationEnabled(gameSettings.VibrationEnabled);
            }

            /// <summary>
            /// Sets a value indicating whether music is enabled.
            /// </summary>
            /// <param name="musicEnabled">if music is enabled; otherwise, <c>false</c>.</param>
            /// <returns>An instance of GameSettingsBuilder class.</returns>
            public GameSettingsBuilder WithMusicEnabled(bool musicEnabled) {
                // Returns the same builder for chaining. When a flag is set more than once, the
                // last call wins.
                _musicEnabled = musicEnabled;
                return this;
            }

            /// <summary>
            /// Sets a value indicating whether sfx is enabled.
            /// </summary>
            /// <param name="sfxEnabled">if sfx is enabled; otherwise, <c>false</c>.</param>
            /// <returns>An instance of GameSettingsBuilder class.</returns>
            public GameSettingsBuilder WithSfxEnabled(bool sfxEnabled) {
                _sfxEnabled = sfxEnabled;
                return this;
            }

            /// <summary>
            /// Sets a value indicating whether vibration is enabled.
            /// </summary>
            /// <param name="vibrationEnabled">if vibration is enabled; otherwise, <c>false</c>.</param>
            /// <returns>An instance of GameSettingsBuilder class.</returns>
            public GameSettingsBuilder WithVibrationEnabled(bool vibrationEnabled) {
                _vibrationEnabled = vibrationEnabled;
                return this;
            }

            /// <summary>
            /// Builds a <see cref="GameSettings"/> instance from the stored values.
            /// </summary>
            /// <returns>An instance of GameSettings class.</returns>
            public GameSettings Build() {
                // A flag that was never set is false, the default for bool. Each call returns a
                // new instance, and later builder changes do not alter objects already built,
                // because the values are copied into readonly fields.
                return new GameSettings(_musicEnabled, _sfxEnabled, _vibrationEnabled);
            }

            #endregion
        }

        #endregion
    }
}
