/*
 * Drives a particle system's start lifetime, size, speed and color and its emission rates from one
 * 0–1 value. Each enabled parameter is blended between a stored endpoint 0 and endpoint 1. The
 * endpoints are filled by sampling the system's current settings through context-menu commands, so
 * the usual order is: assign the system, configure and sample state 0, configure and sample state
 * 1, then set status. SetValues writes the blended values back, starts playback and passes the
 * same value to the listed child instances, which repeat the process on their own systems.
 */
using UnityEngine;
using System;


	/// <summary>
	/// Marked to run in edit mode, so the component's lifecycle callbacks also fire on scene
	/// objects outside play mode.
	/// </summary>
	[ExecuteInEditMode]
	public class FXScale : MonoBehaviour
	{

		[Header("Particle System:")]
		public ParticleSystem m_particleSystem;
		/// <summary>
		/// Instances that receive this instance's status on every SetValues. GetParticleSystem
		/// fills it, and the list can contain this instance itself, which SetValues skips.
		/// </summary>
		public FXScale[] m_children;

		[Header("Value:")]
		[Range(0,1)]
		public float m_status;

		[Header("Run this in editor?")]
		public bool m_do = false;

		/// <summary>
		/// Each flag enables one parameter group in SetValues. Groups left off keep whatever the
		/// particle system already has. GetValues samples every group regardless of these flags.
		/// </summary>
		[Header("Particle parameters:")]
		public bool m_doLifetime = false;
		public bool m_doSize = false;
		public bool m_doSpeed = false;
		public bool m_doColor = false;
        public bool m_doRateByTime = false;
        public bool m_doRateByDistance = false;
        public bool m_doChildren = true;

		/// <summary>
		/// Endpoint pairs: x holds the single constant or the minimum of a two-constant range, and
		/// y holds the maximum. The color pairs split the same way, with *x as the single color or
		/// minimum and *y as the maximum.
		/// </summary>
		public Vector2 m_lifetime0 = Vector2.one;
		public Vector2 m_lifetime1 = Vector2.one;
		public Vector2 m_size0 = Vector2.one;
		public Vector2 m_size1 = Vector2.one;
		public Vector2 m_speed0 = Vector2.one;
		public Vector2 m_speed1 = Vector2.one;
		public Color m_color0x = Color.white;
		public Color m_color1x = Color.white;
		public Color m_color0y = Color.white;
		public Color m_color1y = Color.white;
        public Vector2 m_rateByTime0 = Vector2.one;
        public Vector2 m_rateByTime1 = Vector2.one;
        public Vector2 m_rateByDistance0 = Vector2.one;
        public Vector2 m_rateByDistance1 = Vector2.one;

        /// <summary>
        /// Setting status applies it at once, which also updates the children and starts playback.
        /// </summary>
        public float status { get { return m_status; } set { m_status = value; SetValues(); } }


		void Swap(ref Vector2 left, ref Vector2 right)
		{
			Vector2 v = left;
			left = right;
			right = v;
		}

		void Swap(ref Color left, ref Color right)
		{
			Color v = left;
			left = right;
			right = v;
		}

		/// <summary>
		/// Exchanges every 0 endpoint with its 1 endpoint, which reverses the direction status runs
		/// without resampling anything.
		/// </summary>
		[ContextMenu("Swap 0 and 1")]
		private void Swap01()
		{
			Swap(ref m_lifetime0, ref m_lifetime1);
			Swap(ref m_size0, ref m_size1);
			Swap(ref m_speed0, ref m_speed1);
			Swap(ref m_color0x, ref m_color1x);
			Swap(ref m_color0y, ref m_color1y);
            Swap(ref m_rateByDistance0, ref m_rateByDistance1);
            Swap(ref m_rateByTime0, ref m_rateByTime1);
        }


		/// <summary>
		/// Only Constant and TwoConstants modes are blended. Curve and gradient modes are read and
		/// written back unchanged.
		/// </summary>
		[ContextMenu("Set Values")]
		public virtual void SetValues()
		{
			// Without a particle system nothing is changed, playback is not started and the
			// children are not visited.
			if (m_particleSystem == null)
			{
				Console.LogError("(FXScale) " + name + ": missing Particle System.");
				return;
			}

			// Main:
			ParticleSystem.MainModule main = m_particleSystem.main;

			if(m_doLifetime)
			{
				// MinMaxCurve is a struct copy, so it is edited locally and assigned back below.
				// Without that write-back the change would be lost.
				ParticleSystem.MinMaxCurve lifetime = main.startLifetime;

				if(lifetime.mode == ParticleSystemCurveMode.Constant)
				{
					lifetime.constant = Mathf.Lerp(m_lifetime0.x, m_lifetime1.x, m_status);
				}
				if(lifetime.mode == ParticleSystemCurveMode.TwoConstants)
				{
					// Example: m_lifetime0 = (1, 2), m_lifetime1 = (3, 6) and status 0.25 give min
					// 1.5 and max 3. Mathf.Lerp clamps status to 0..1.
					lifetime.constantMin = Mathf.Lerp(m_lifetime0.x, m_lifetime1.x, m_status);
					lifetime.constantMax = Mathf.Lerp(m_lifetime0.y, m_lifetime1.y, m_status);
				}

				main.startLifetime = lifetime;
			}

			if(m_doSize)
			{
				ParticleSystem.MinMaxCurve size = main.startSize;

				if(size.mode == ParticleSystemCurveMode.Constant)
				{
					size.constant = Mathf.Lerp(m_size0.x, m_size1.x, m_status);
				}
				if(size.mode == ParticleSystemCurveMode.TwoConstants)
				{
					size.constantMin = Mathf.Lerp(m_size0.x, m_size1.x, m_status);
					size.constantMax = Mathf.Lerp(m_size0.y, m_size1.y, m_status);
				}

				main.startSize = size;
			}

			if(m_doSpeed)
			{
				ParticleSystem.MinMaxCurve speed = main.startSpeed;

				if(speed.mode == ParticleSystemCurveMode.Constant)
				{
					speed.constant = Mathf.Lerp(m_speed0.x, m_speed1.x, m_status);
				}
				if(speed.mode == ParticleSystemCurveMode.TwoConstants)
				{
					speed.constantMin = Mathf.Lerp(m_speed0.x, m_speed1.x, m_status);
					speed.constantMax = Mathf.Lerp(m_speed0.y, m_speed1.y, m_status);
				}

				main.startSpeed = speed;
			}

			if(m_doColor)
			{
				ParticleSystem.MinMaxGradient color = main.startColor;

				if(color.mode == ParticleSystemGradientMode.Color)
				{
					// Color.Lerp blends all four channels, including alpha.
					color.color = Color.Lerp(m_color0x, m_color1x, m_status);
				}
				if(color.mode == ParticleSystemGradientMode.TwoColors)
				{
					color.colorMin = Color.Lerp(m_color0x, m_color1x, m_status);
					color.colorMax = Color.Lerp(m_color0y, m_color1y, m_status);
				}

				main.startColor = color;
			}


            // Emission:
            ParticleSystem.EmissionModule emission = m_particleSystem.emission;

            // Emission rates follow the same read, blend and write-back pattern as the main-module
            // values.
            if(m_doRateByTime)
            {
                
                ParticleSystem.MinMaxCurve emissionT = emission.rateOverTime;

                if(emissionT.mode == ParticleSystemCurveMode.Constant)
                {
                    emissionT.constant = Mathf.Lerp(m_rateByTime0.x, m_rateByTime1.x, m_status);
                }
                if(emissionT.mode == ParticleSystemCurveMode.TwoConstants)
                {
                    emissionT.constantMin = Mathf.Lerp(m_rateByTime0.x, m_rateByTime1.x, m_status);
                    emissionT.constantMax = Mathf.Lerp(m_rateByTime0.y, m_rateByTime1.y, m_status);
                }

                emission.rateOverTime = emissionT;
            }

            if(m_doRateByDistance)
            {
                
                ParticleSystem.MinMaxCurve emissionD = emission.rateOverDistance;

                if(emissionD.mode == ParticleSystemCurveMode.Constant)
                {
                    emissionD.constant = Mathf.Lerp(m_rateByDistance0.x, m_rateByDistance1.x, m_status);
                }
                if(emissionD.mode == ParticleSystemCurveMode.TwoConstants)
                {
                    emissionD.constantMin = Mathf.Lerp(m_rateByDistance0.x, m_rateByDistance1.x, m_status);
                    emissionD.constantMax = Mathf.Lerp(m_rateByDistance0.y, m_rateByDistance1.y, m_status);
                }

                emission.rateOverDistance = emissionD;
            }


            // Play:
            if (!m_particleSystem.isPlaying)
            {
                // Starts a stopped system so the new values show immediately. A playing system is
                // left running.
                m_particleSystem.Play();
            }


            // Also affect children:
            if (m_children != null)
            {
                foreach (FXScale child in m_children)
                {
                    // GetComponentsInChildren includes the component on this same object, so
                    // skipping itself keeps SetValues from calling itself endlessly.
                    if (!child.Equals(this))
                    {
                        // Sets the field rather than the status property, so the child applies
                        // once, through the explicit call. Each child then continues down its own
                        // m_children.
                        child.m_status = m_status;
                        child.SetValues();
                    }
                }
            }

        }


		[ContextMenu("Get Particle System")]
		void GetParticleSystem()
		{
			// Replaces the reference only when a ParticleSystem is on this same object; otherwise
			// the current assignment stays.
			ParticleSystem ps = GetComponent<ParticleSystem>();
			if(ps != null)
			{
				m_particleSystem = ps;
			}

            if(m_doChildren)
            {
                // Collects every active FXScale at or below this object, this one included. With
                // m_doChildren off, the existing list is kept.
                m_children = GetComponentsInChildren<FXScale>();
            }
		}


		[ContextMenu("Sample Values for 0")]
		void GetZeroValues()
		{
			GetValues(false);
		}

		[ContextMenu("Sample Values for 1")]
		void GetOneValues()
		{
			GetValues(true);
		}

		/// <summary>
		/// Copies the system's current settings into endpoint 1 when isOne is true, otherwise into
		/// endpoint 0. Any mode other than TwoConstants stores .constant in both x and y, so a
		/// curve-mode parameter records only its constant field.
		/// </summary>
		void GetValues(bool isOne)
		{
			if (m_particleSystem == null)
			{
				Console.LogError("(FXScale) " + name + ": missing Particle System.");
				return;
			}

			ParticleSystem.MainModule main = m_particleSystem.main;

			ParticleSystem.MinMaxCurve lifetime = main.startLifetime;
			if(lifetime.mode == ParticleSystemCurveMode.TwoConstants)
			{
				if(isOne) m_lifetime1 = new Vector2(lifetime.constantMin, lifetime.constantMax);
				else m_lifetime0 = new Vector2(lifetime.constantMin, lifetime.constantMax);
			}
			else
			{
				if(isOne) m_lifetime1 = new Vector2(lifetime.constant, lifetime.constant);
				else m_lifetime0 = new Vector2(lifetime.constant, lifetime.constant);
			}

			ParticleSystem.MinMaxCurve size = main.startSize;
			if(size.mode == ParticleSystemCurveMode.TwoConstants)
			{
				if(isOne) m_size1 = new Vector2(size.constantMin, size.constantMax);
				else m_size0 = new Vector2(size.constantMin, size.constantMax);
			}
			else
			{
				if(isOne) m_size1 = new Vector2(size.constant, size.constant);
				else m_size0 = new Vector2(size.constant, size.constant);
			}

			ParticleSystem.MinMaxCurve speed = main.startSpeed;
			if(speed.mode == ParticleSystemCurveMode.TwoConstants)
			{
				if(isOne) m_speed1 = new Vector2(speed.constantMin, speed.constantMax);
				else m_speed0 = new Vector2(speed.constantMin, speed.constantMax);
			}
			else
			{
				if(isOne) m_speed1 = new Vector2(speed.constant, speed.constant);
				else m_speed0 = new Vector2(speed.constant, speed.constant);
			}

			ParticleSystem.MinMaxGradient color = main.startColor;
			// Two-color mode stores the minimum in *x and the maximum in *y. Any other mode copies
			// .color into both.
			if(color.mode == ParticleSystemGradientMode.TwoColors)
			{
				if(isOne)
                {
                    m_color1x = color.colorMin;
                    m_color1y = color.colorMax;
                }
				else
                {
                    m_color0x = color.colorMin;
                    m_color0y = color.colorMax;
                }
			}
			else
			{
				if(isOne)
                {
                    m_color1x = color.color;
                    m_color1y = color.color;
                }
				else
                {
                    m_color0x = color.color;
                    m_color0y = color.color;
                }
			}

            ParticleSystem.EmissionModule emission = m_particleSystem.emission;

            ParticleSystem.MinMaxCurve emissionT = emission.rateOverTime;
            if(emissionT.mode == ParticleSystemCurveMode.TwoConstants)
            {
                if(isOne) m_rateByTime1 = new Vector2(emissionT.constantMin, emissionT.constantMax);
                else m_rateByTime0 = new Vector2(emissionT.constantMin, emissionT.constantMax);
            }
            else
            {
                if(isOne) m_rateByTime1 = new Vector2(emissionT.constant, emissionT.constant);
                else m_rateByTime0 = new Vector2(emissionT.constant, emissionT.constant);
            }

            ParticleSystem.MinMaxCurve emissionD = emission.rateOverDistance;
            if(emissionD.mode == ParticleSystemCurveMode.TwoConstants)
            {
                if(isOne) m_rateByDistance1 = new Vector2(emissionD.constantMin, emissionD.constantMax);
                else m_rateByDistance0 = new Vector2(emissionD.constantMin, emissionD.constantMax);
            }
            else
            {
                if(isOne) m_rateByDistance1 = new Vector2(emissionD.constant, emissionD.constant);
                else m_rateByDistance0 = new Vector2(emissionD.constant, emissionD.constant);
            }
        }

		/// <summary>
		/// Empty here. Because it is protected virtual, a derived class can override it.
		/// </summary>
		protected virtual void Update()
		{
		}
	}
