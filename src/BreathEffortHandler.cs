/*
 * Builds one breathing-cycle pressure waveform from ten byte settings, sampled at 512 points per
 * second, and publishes it through PressureProfile. Slider changes arrive in UpdateData, which
 * maps the slider's VariableName onto one property. Each of the ten byte setters immediately calls
 * ComputeEffort, which rebuilds the whole list with the sinusoidal generator. A generator holds a
 * mutex shared by all instances while it builds a new list, and raises PropertyChanged for
 * "PressureProfile" after releasing it. Listeners such as Write, and Advanced.UpdateGraph (which
 * marshals onto the UI dispatcher), then read the new list on the generator's thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Plugin_ASLBreathEffort
{
    /// <summary>
    /// Holds the breathing-effort settings and the waveform derived from them; inspiratory phases
    /// produce negative pressures and expiratory phases positive ones. Phase lengths are
    /// percentages of the cycle period, so their sum decides whether the cycle ends in a
    /// zero-pressure tail (sum under 100) or is cut short (sum over 100).
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = false, StripAfterObfuscation = true)]
    public class BreathEffortHandler : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// One waveform sample: Time is seconds from the cycle start (sample index divided by 512),
        /// and Pressure is in the same units as InspPressure and ExpPressure.
        /// </summary>
        public class Data {
            public double Time {
                set;
                get;
            }

            public double Pressure {
                set;
                get;
            }
        }

		/// <summary>
		/// Represents the model for pressure profile
		/// </summary>
		private List<Data> _pressureProfile;


        /// <summary>
        /// Breaths per minute; the cycle period is 60 / Rate seconds, so the default of 12 gives a
        /// 5 s cycle of 2560 samples. Zero selects the flat paused profile in every generator.
        /// </summary>
        private byte _rate = 12;
		public byte Rate
		{
            get {
                return _rate;
            }
			set
			{
                _rate = value;
				// Every setter rebuilds the full profile, so assigning several settings in a row
				// recomputes and re-announces it once per assignment.
				ComputeEffort();
			}
		}
		/// <summary>
		/// Pause and the six rise/hold/release settings are each a percentage of the period,
		/// converted to seconds as value / 100 * period; with Rate 12, a value of 26 gives 1.3 s.
		/// </summary>
		private byte _pause;
		public byte Pause
		{
			get
			{
				return _pause;
			}
			set
			{
				_pause = value;
				ComputeEffort();
			}
		}
		/// <summary>
		/// Peak inspiratory magnitude; the generators negate it, so the inspiratory plateau sits at
		/// -InspPressure.
		/// </summary>
		private byte _inspPressure = 5;
		public byte InspPressure
		{
			get
			{
				return _inspPressure;
			}
			set
			{
				_inspPressure = value;
				ComputeEffort();
			}
		}
		/// <summary>
		/// Peak expiratory pressure, used with its sign unchanged, so expiratory phases run from 0
		/// up to ExpPressure and back.
		/// </summary>
		private byte _expPressure;
		public byte ExpPressure
		{
			get
			{
				return _expPressure;
			}
			set
			{
				_expPressure = value;
				ComputeEffort();
			}
		}
		private byte _inspRise = 26;
		public byte InspRise
		{
			get
			{
				return _inspRise;
			}
			set
			{
				_inspRise = value;
				ComputeEffort();
			}
		}
		private byte _inspHold;
		public byte InspHold
		{
			get
			{
				return _inspHold;
			}
			set
			{
				_inspHold = value;
				ComputeEffort();
			}
		}
		private byte _inspRelease = 24;
		public byte InspRelease
		{
			get
			{
				return _inspRelease;
			}
			set
			{
				_inspRelease = value;
				ComputeEffort();
			}
		}
		private byte _expRise;
		public byte ExpRise
		{
			get
			{
				return _expRise;
			}
			set
			{
				_expRise = value;
				ComputeEffort();
			}
		}
		private byte _expHold;
		public byte ExpHold
		{
			get
			{
				return _expHold;
			}
			set
			{
				_expHold = value;
				ComputeEffort();
			}
		}
		private byte _expRelease;
		public byte ExpRelease
		{
			get
			{
				return _expRelease;
			}
			set
			{
				_expRelease = value;
				ComputeEffort();
			}
		}

        /// <summary>
        /// Each recompute replaces the list rather than editing it in place, so a reader holding
        /// the previous reference keeps the old waveform; changes are announced through
        /// PropertyChanged for that reason.
        /// </summary>
        public List<Data> PressureProfile {
            set {
                _pressureProfile = value;
            }
            get {
                return _pressureProfile;
            }
        }

        /// <summary>
        /// Called on each parameter change, updates the parameter matching the variable name of the slider that actually performed the change.
        /// </summary>
        public void UpdateData(object sender, System.EventArgs e) {
            //We are sure to find a RadialSliderProperties, since this event is registred only to radialsliders
            RadialSliderProperties model = sender as RadialSliderProperties;


            // Precondition: sender must be a RadialSliderProperties, otherwise model is null and
            // this line throws. A VariableName not listed here is ignored. Convert.ToByte throws
            // OverflowException for a value below 0 or above 255, so slider ranges must fit in a
            // byte.
            switch (model.VariableName) {
                case "breathing_rate":
                    this.Rate = Convert.ToByte(model.SliderValue);
                    break;

                case "spont_pause_percent":
                    this.Pause = Convert.ToByte(model.SliderValue);
                    break;

                case "spont_insp_pressure":
                    this.InspPressure = Convert.ToByte(model.SliderValue);
                    break;

                case "spont_exp_pressure":
                    this.ExpPressure = Convert.ToByte(model.SliderValue);
                    break;

                case "insp_rise":
                    this.InspRise = Convert.ToByte(model.SliderValue);
                    break;

                case "insp_hold":
                    this.InspHold = Convert.ToByte(model.SliderValue);
                    break;

                case "insp_release":
                    this.InspRelease = Convert.ToByte(model.SliderValue);
                    break;

                case "exp_rise":
                    this.ExpRise = Convert.ToByte(model.SliderValue);
                    break;

                case "exp_hold":
                    this.ExpHold = Convert.ToByte(model.SliderValue);
                    break;

                case "exp_release":
                    this.ExpRelease = Convert.ToByte(model.SliderValue);
                    break;
            }
        }

        /// <summary>
        /// Selects the generator used after every setting change. FirstOrderEffort and
        /// SecondOrderEffort share its phase layout and differ only in the curve shape of the rise
        /// and release phases.
        /// </summary>
        public void ComputeEffort() {
            SinusoidalEffort();
        }

        /*
         * Signal generators
         */
        /// <summary>
        /// Synchronisation object to prevent a signal generator to be called again while not yet finished
        /// Scope : all class instances
        /// </summary>
        private static Mutex mutex = new Mutex();

        /// <summary>
        /// Builds the profile as consecutive phases: inspiratory rise, hold and release, pause,
        /// expiratory rise, hold and release, then zeros until the cycle ends. Sample index j runs
        /// once across the whole cycle, while i restarts at zero in each curved phase, so time[i]
        /// is the time since that phase began.
        /// </summary>
        public void SinusoidalEffort() {
            // The static Mutex serialises generation across all instances. A Mutex is owned by the
            // thread that waited on it, so each ReleaseMutex below must run on the same thread as
            // this wait.
            mutex.WaitOne();
            List<Data> Values = new List<Data>();

            //If simulator is paused => Rate == 0
            if (_rate == 0) {
                // The paused profile has 2560 entries, the same count as a cycle at the default
                // rate of 12. Every Time and Pressure is 0, because the array is only allocated
                // and never filled.
                double[] Time = new double[2560];

                foreach (double t in Time) {
                    Values.Add(new Data { Time = t, Pressure = 0 });
                }
                _pressureProfile = Values;
                mutex.ReleaseMutex();
                //update of src is refused by binding factory since the list reference has not changed. Thus we manually notify the binding factory
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("PressureProfile"));
                return;
            }

            //Cycle duration
            double period = 60.0 / _rate;

            //Number of points in the effort list. Based on a Fs = 512Hz.
            double[] time = new double[(int)(512.0 * period)];

            // time[t] = t / 512; for example, index 666 is 1.30078 s.
            for (int t = 0; t < time.Length; t++) {
                time[t] = (double)t / 512;
            }
            double startTime = 0; //current start time of the computed slope

            double duration = (double)_inspRise / 100 * period;
            // omega makes the phase duration a quarter sine period. With a duration of 1.3 s,
            // omega = 1 / 5.2 ≈ 0.192 Hz, so sin(2π·omega·t) climbs from 0 at t = 0 to 1 at t =
            // 1.3 s, and the pressure ends at -InspPressure.
            double omega = 1 / (duration * 4);
            // i is phase-local and j is cycle-global; i never exceeds j, so time[i] is in range
            // whenever the j < time.Length check passes.
            int i = 0;
            int j = 0;

			//Compute values for Sinusoidal effort
			//Breath rise
			while (j < duration * 512) {
                // Phases that together exceed 100 % of the period run past time.Length. This check
                // drops those samples, and the final fill loop adds zeros for any missing ones, so
                // the list always holds exactly time.Length entries with Time = j / 512.
                if (j < time.Length) {
                    double pres = -_inspPressure * Math.Sin(2 * Math.PI * omega * time[i]);
                    Values.Add(new Data { Time = time[j], Pressure = pres });
				}
                j++;
                i++;
			}
            //time gap of j/512 already added to the list
            startTime += duration;

            // Phase ends are compared against cumulative startTime in seconds times 512, not
            // against summed sample counts, so fractional boundaries don't drift. With Rate 12 and
            // InspRise 26, the rise covers j = 0..665 because 665 < 665.6.
            duration = (double)_inspHold / 100 * period;

            //Plateau
            while (j < (duration + startTime) * 512) {
                if (j < time.Length) {
                    Values.Add(new Data { Time = time[j], Pressure = -_inspPressure });
                }
                j++;
            }

            startTime += duration;

            duration = (double)_inspRelease / 100 * period;
            // Recomputed for the release length so that the release is again a quarter period. A
            // release setting of 0 gives a duration of 0, and its loop then runs no iterations
            // because j already reaches startTime * 512.
            omega = 1 / (duration * 4);
            i = 0;

            while (j < (duration + startTime) * 512) {
                if (j < time.Length)
				{
					// Adding π/2 turns the sine into a cosine, so the release starts at
					// -InspPressure and reaches 0 at the end of the phase.
					double pres = -_inspPressure * Math.Sin((2 * Math.PI * omega * time[i]) + Math.PI / 2);
                    Values.Add(new Data { Time = time[j], Pressure = pres });
				}
                j++;
                i++;
            }
            startTime += duration;

            // The pause holds pressure at 0 between inspiration and expiration.
            duration = (double)_pause / 100 * period;
            while (j < (duration + startTime) * 512) {
                if (j < time.Length) {
					Values.Add(new Data { Time = time[j], Pressure = 0 });
                }
				j++;
			}
            startTime += duration;

            duration = (double)_expRise / 100 * period;
			omega = 1 / (duration * 4);
			i = 0;

            while (j < (duration + startTime) * 512)
			{
                if (j < time.Length) {
					// The same quarter-sine rise as inspiration, but positive, going from 0 to
					// ExpPressure.
					double pres = _expPressure * Math.Sin((2 * Math.PI * omega * time[i]));
					Values.Add(new Data { Time = time[j], Pressure = pres });
				}
				j++;
				i++;
			}
            startTime += duration;

            duration = (double)_expHold / 100 * period;

            while (j < (duration + startTime) * 512) {
                if (j < time.Length) {
					Values.Add(new Data { Time = time[j], Pressure = _expPressure });
                }
				j++;
			}
            startTime += duration;

			duration = (double)_expRelease / 100 * period;
			omega = 1 / (duration * 4);
			i = 0;

            while (j < (duration + startTime) * 512)
			{
                if (j < time.Length)
				{
					// Cosine fall from ExpPressure back to 0 over the release duration.
					double pres = _expPressure * Math.Sin((2 * Math.PI * omega * time[i]) + (Math.PI / 2));
					Values.Add(new Data { Time = time[j], Pressure = pres });
				}
				j++;
				i++;
			}

			// Fills the rest of the cycle with zeros when the phase percentages sum to less than
			// 100.
			while (j < time.Length)
			{
				if (j < time.Length)
				{
					Values.Add(new Data { Time = time[j], Pressure = 0 });
				}
				j++;
			}

            // The new list is swapped in while the mutex is still held, so another generator's
            // assignment cannot interleave with this one.
            _pressureProfile = Values;
            // The event is raised after the release, so handlers such as Write run without
            // blocking other generators waiting on the mutex.
            mutex.ReleaseMutex();

            //Broadcasts event to notify update of PressureProfile. Needed for the graph to be up to date
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("PressureProfile"));
        }

        /// <summary>
        /// Same phase layout as SinusoidalEffort, but the rise and release phases follow
        /// first-order exponentials instead of quarter sines.
        /// </summary>
        public void FirstOrderEffort() {
            mutex.WaitOne();
            List<Data> Values = new List<Data>();

            //If simulator is paused => Rate == 0
            if (_rate == 0) {
                double[] Time = new double[2560];

                foreach (double t in Time) {
                    Values.Add(new Data { Time = t, Pressure = 0 });
                }
                _pressureProfile = Values;
                mutex.ReleaseMutex();
                //update of src is refused by binding factory since the list reference has not changed. Thus we manually notify the binding factory
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("PressureProfile"));
                return;
            }

            //Cycle duration
            double period = 60.0 / _rate;

            //Number of points in the effort list. Based on a Fs = 512Hz.
            double[] time = new double[(int)(512.0 * period)];

            // Each curved phase lasts ten time constants (tau = duration / 10). About exp(-10) ≈
            // 4.5e-5 of the step remains at the phase end, so the curve meets the next level
            // almost exactly.
            byte timeConstantsPerPhase = 10;

            for (int t = 0; t < time.Length; t++) {
                time[t] = (double)t / 512;
            }
            double startTime = 0; //current start time of the computed slope

            double duration = (double)_inspRise / 100 * period;
            double tau = duration / timeConstantsPerPhase;
            int i = 0;
            int j = 0;

			//Breath rise
			while (j < duration * 512) {
                if(j<time.Length) {
					// Rise from 0 toward -InspPressure; at t = tau it is about -0.632 ×
					// InspPressure.
					double pres = (Math.Exp(-time[i] / tau) - 1) * _inspPressure;
					Values.Add(new Data { Time = time[j], Pressure = pres });
                }

                j++;
                i++;
			}
            //time gap of j/512 already added to the list
            startTime += duration;

            duration = (double)_inspHold / 100 * period;

            //Plateau
            while (j < (duration + startTime) * 512) {
                if (j < time.Length) {
                    Values.Add(new Data { Time = time[j], Pressure = -_inspPressure });
                }
                j++;
            }
            startTime += duration;

            duration = (double)_inspRelease / 100 * period;
            tau = duration / timeConstantsPerPhase;
            i = 0;

            while (j < (duration + startTime) * 512) {
                if (j < time.Length) {
                    // Release decays from -InspPressure toward 0.
                    double pres = -Math.Exp(-time[i] / tau) * _inspPressure;
                    Values.Add(new Data { Time = time[j], Pressure = pres });
                }
                j++;
                i++;
            }

            startTime += duration;

            duration = (double)_pause / 100 * period;
            while (j < (duration + startTime) * 512) {
                if (j < time.Length) {
                    Values.Add(new Data { Time = time[j], Pressure = 0 });
                }
                j++;
            }
            startTime += duration;

            duration = (double)_expRise / 100 * period;
            tau = duration / timeConstantsPerPhase;
            i = 0;

            while (j < (duration + startTime) * 512) {
                if (j < time.Length) {
                    // Rise from 0 toward ExpPressure, mirroring the inspiratory rise with the
                    // opposite sign.
                    double pres = (1 - Math.Exp(-time[i] / tau)) * _expPressure;
                    Values.Add(new Data { Time = time[j], Pressure = pres });
                }
                j++;
                i++;
            }
            startTime += duration;

            duration = (double)_expHold / 100 * period;

            while (j < (duration + startTime) * 512) {
                if (j < time.Length) {
                    Values.Add(new Data { Time = time[j], Pressure = _expPressure });
                }
                j++;
            }
            startTime += duration;

            duration = (double)_expRelease / 100 * period;
            tau = duration / timeConstantsPerPhase;
            i = 0;

            while (j < (duration + startTime) * 512) {
                if (j < time.Length) {
                    // Release decays from ExpPressure toward 0.
                    double pres = Math.Exp(-time[i] / tau) * _expPressure;
                    Values.Add(new Data { Time = time[j], Pressure = pres });
                }
                j++;
                i++;
            }

            while (j < time.Length) {
                if (j < time.Length) {
                    Values.Add(new Data { Time = time[j], Pressure = 0 });
                }
                j++;
                i++;
            }
            _pressureProfile = Values;
            mutex.ReleaseMutex();

            //Broadcasts event to notify update of PressureProfile. Needed for the graph to be up to date
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("PressureProfile"));
        }

        /// <summary>
        /// Same phase layout, using the shape exp(-t/tau)·sin(wn·t + theta)/sin(theta). This equals
        /// 1 at t = 0, so each rise starts at 0 and each release starts at its plateau level.
        /// </summary>
        public void SecondOrderEffort() {
            mutex.WaitOne();
            List<Data> Values = new List<Data>();

            //If simulator is paused => Rate == 0
            if (_rate == 0) {
                double[] Time = new double[2560];

                foreach (double t in Time) {
                    Values.Add(new Data { Time = t, Pressure = 0 });
                }
                _pressureProfile = Values;
                mutex.ReleaseMutex();
                //update of src is refused by binding factory since the list reference has not changed. Thus we manually notify the binding factory
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("PressureProfile"));
                return;
            }

            //Cycle duration
            double period = 60.0 / _rate;

            //Number of points in the effort list. Based on a Fs = 512Hz.
            double[] time = new double[(int)(512.0 * period)];

            // wn is a fixed angular frequency of 1 rad/s, and theta = atan(wn·tau); for example,
            // tau = 0.13 s gives theta ≈ 0.129 rad.
            double wn = 1.0;
            byte timeConstantsPerPhase = 10;

            for (int t = 0; t < time.Length; t++) {
                time[t] = (double)t / 512;
            }
            double startTime = 0; //current start time of the computed slope

            double duration = (double)_inspRise / 100 * period;
            double tau = duration / timeConstantsPerPhase;
            double theta = Math.Atan(wn * tau);
            int i = 0;
            int j = 0;

			//Breath rise
			while (j < duration * 512) {
                if (j < time.Length) {
					// Rise: (shape − 1) × InspPressure, starting at 0 and moving toward
					// -InspPressure as the exponential dies away.
					double pres = (Math.Exp(-time[i] / tau) * Math.Sin(wn * time[i] + theta) / Math.Sin(theta) - 1) * _inspPressure;
					Values.Add(new Data { Time = time[j], Pressure = pres });
                }

                j++;
                i++;
			}
            //time gap of j/512 already added to the list
            startTime += duration;

            duration = (double)_inspHold / 100 * period;

            //Plateau
            while (j < (duration + startTime) * 512) {
                if (j < time.Length) {
                    Values.Add(new Data { Time = time[j], Pressure = -_inspPressure });
                }
                j++;
            }
            startTime += duration;

            duration = (double)_inspRelease / 100 * period;
            tau = duration / timeConstantsPerPhase;
            theta = Math.Atan(wn * tau);
            i = 0;

            while (j < (duration + startTime) * 512) {
                if (j < time.Length) {
                    // Release: -shape × InspPressure, going from -InspPressure toward 0.
                    double pres = -Math.Exp(-time[i] / tau) * Math.Sin(wn * time[i] + theta) / Math.Sin(theta) * _inspPressure;
                    Values.Add(new Data { Time = time[j], Pressure = pres });
                }
                j++;
                i++;
            }

            startTime += duration;

            duration = (double)_pause / 100 * period;
            while (j < (duration + startTime) * 512) {
                if (j < time.Length) {
                    Values.Add(new Data { Time = time[j], Pressure = 0 });
                }
                j++;
            }
            startTime += duration;

            duration = (double)_expRise / 100 * period;
            tau = duration / timeConstantsPerPhase;
            theta = Math.Atan(wn * tau);
            i = 0;

            while (j < (duration + startTime) * 512) {
                if (j < time.Length) {
                    // Rise: (1 − shape) × ExpPressure, going from 0 toward ExpPressure.
                    double pres = (1 - Math.Exp(-time[i] / tau) * Math.Sin(wn * time[i] + theta) / Math.Sin(theta)) * _expPressure;
                    Values.Add(new Data { Time = time[j], Pressure = pres });
                }
                j++;
                i++;
            }
            startTime += duration;

            duration = (double)_expHold / 100 * period;

            while (j < (duration + startTime) * 512) {
                if (j < time.Length) {
                    Values.Add(new Data { Time = time[j], Pressure = _expPressure });
                }
                j++;
            }
            startTime += duration;

            duration = (double)_expRelease / 100 * period;
            tau = duration / timeConstantsPerPhase;
            theta = Math.Atan(wn * tau);
            i = 0;

            while (j < (duration + startTime) * 512) {
                if (j < time.Length) {
                    // Release: shape × ExpPressure, going from ExpPressure toward 0.
                    double pres = Math.Exp(-time[i] / tau) * Math.Sin(wn * time[i] + theta) / Math.Sin(theta) * _expPressure;
                    Values.Add(new Data { Time = time[j], Pressure = pres });
                }
                j++;
                i++;
            }

            while (j < time.Length) {
                if (j < time.Length) {
                    Values.Add(new Data { Time = time[j], Pressure = 0 });
                }
                j++;
                i++;
            }
            _pressureProfile = Values;
            mutex.ReleaseMutex();

            //Broadcasts event to notify update of PressureProfile. Needed for the graph to be up to date
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("PressureProfile"));
        }

        /*
         * User Control management
         */

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Subscribers run synchronously on the calling thread, which for profile updates is
        /// whichever thread ran the generator. The null check covers the case of no subscribers.
        /// </summary>
        private void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e) {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
        
        /// <summary>
        /// Save the computed profil into a file.Current's update function
        /// </summary>
        /// <param name="sender">Excpet this to be the instance of the object that triggered this event (ie the BreathEffortHandler).</param>
        /// <param name="e">Event type.We except the event PropertyChanged of the type PressureProfile, so that the file is saved only when a new signal has been computed</param>
        public void Write(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // Meant for PropertyChanged; any other property name returns without touching the
            // file, so the file is rewritten only after a new profile is built.
            if (e.PropertyName != "PressureProfile") return;
            // The path is relative to the process working directory, and the breath folder must
            // already exist; false overwrites the file each time.
            StreamWriter current = new StreamWriter("breath\\current.in", false);
            foreach (Data i in PressureProfile)
            {

                // Writes one pressure per line with no time column, so the 512-per-second sample
                // rate is implicit in the line position. Invariant culture keeps the decimal
                // separator a dot regardless of system locale.
                current.WriteLine(i.Pressure.ToString(CultureInfo.InvariantCulture));
            }
            current.Close();
        }
    }
}
