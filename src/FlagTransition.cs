/*
 * Animates a waving flag background. It keeps a list of color profiles and writes them into the
 * flag's material, and optionally into a three-tone vignette on a mesh renderer or a widget. It
 * also feeds the shader's wave parameters and an accumulated wave time every frame. Animate
 * snapshots the on-screen colors as a start point and begins a timed transition toward a chosen
 * profile. Update then blends colors along one curve and wave parameters along another until
 * progress reaches 1. SetTo jumps straight to a profile, and Init gives the renderers their own
 * material copies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

	public class FlagTransition : MonoBehaviour
	{
		/// <summary>
		/// Named indices into m_profiles. The value is cast to int, so Cyan selects m_profiles[0],
		/// Purple m_profiles[1] and so on, and the list order must match.
		/// </summary>
		public enum BackgroundColors {
			Cyan, Purple, Yellow, Orange, Green, Red, Blue
		};

		[SerializeField]
		static private FlagTransition m_instance;
		/// <summary>
		/// Assigned only in Init, so it stays null until Init runs.
		/// </summary>
		public static FlagTransition instance { get; private set; }

		/// <summary>
		/// One palette. light and dark go to the flag material's _ColorLight and _ColorDark, and
		/// the three vignette colors go to a tritone material's _ColorLight, _ColorMedium and
		/// _ColorDark.
		/// </summary>
		[Serializable]
		public class ColorProfiles
		{
			public string name = "Colors 0";
			public Color light = Color.white;
			public Color dark = Color.gray;

            public Color vignetteLt = Color.white;
            public Color vignetteMd = Color.gray;
            public Color vignetteDk = Color.black;

			public ColorProfiles ()
			{
				this.name = "Colors 0";
				this.light = Color.white;
				this.dark = Color.gray;
                this.vignetteLt = Color.white;
                this.vignetteMd = Color.gray;
                this.vignetteDk = Color.black;
			}

			/// <summary>
			/// Field-by-field copy. Color is a value type, so editing the copy never touches p.
			/// </summary>
			public ColorProfiles (ColorProfiles p)
			{
				this.name = p.name;
				this.light = p.light;
				this.dark = p.dark;
                this.vignetteLt = p.vignetteLt;
                this.vignetteMd = p.vignetteMd;
                this.vignetteDk = p.vignetteDk;
			}

			/// <summary>
			/// Builds a fresh default palette on every read.
			/// </summary>
			public static ColorProfiles vanilla
			{
				get
				{
					return new ColorProfiles{
						name = "Colors 0",
						light = Color.white,
						dark = Color.gray,
                        vignetteLt = Color.white,
                        vignetteMd = Color.gray,
                        vignetteDk = Color.black
					};
				}
			}

			// Material Methods:
			public void GetColorProfileFromMaterial(Material m)
			{
				// A null material, or one missing either color property, leaves the profile
				// unchanged. A successful read also renames the profile "New Color".
				if(m == null) return;

				if(m.HasProperty("_ColorDark") && m.HasProperty("_ColorLight"))
				{
					name = "New Color";
					light = m.GetColor("_ColorLight");
					dark = m.GetColor("_ColorDark");
				}
			}

			public void SetColorProfileToMaterial(Material m)
			{
				if(m == null) return;

				if(m.HasProperty("_ColorDark") && m.HasProperty("_ColorLight"))
				{
					m.SetColor("_ColorLight", light);
					m.SetColor("_ColorDark", dark);
				}
			}

            /// <summary>
            /// Needs all three properties; otherwise the vignette colors stay as they were. The
            /// public callers check for null before calling this.
            /// </summary>
            private void GetColorFromTritoneMaterial(Material m)
            {
                if (m.HasProperty("_ColorDark") && m.HasProperty("_ColorMedium") && m.HasProperty("_ColorLight"))
                {
                    vignetteDk = m.GetColor("_ColorDark");
                    vignetteMd = m.GetColor("_ColorMedium");
                    vignetteLt = m.GetColor("_ColorLight");
                }
            }

            public void GetColorFromVignette(MeshRenderer w)
            {
                if (w == null) return;
                if (w.sharedMaterial == null) return;
                
                GetColorFromTritoneMaterial(w.sharedMaterial);
            }

            public void GetColorFromVignette(UIWidget w)
            {
                if (w == null) return;
                if (w.material == null) return;
                
                GetColorFromTritoneMaterial(w.material);
            }

            private bool SetColorToTritoneMaterial(Material m)
            {
                if (m.HasProperty("_ColorDark") && m.HasProperty("_ColorMedium") && m.HasProperty("_ColorLight"))
                {
                    m.SetColor("_ColorDark", vignetteDk);
                    m.SetColor("_ColorMedium", vignetteMd);
                    m.SetColor("_ColorLight", vignetteLt);
                    return true;
                }
                return false;
            }

            public void SetColorToVignette(MeshRenderer w)
            {
                if (w == null) return;
                if (w.sharedMaterial == null) return;

                SetColorToTritoneMaterial(w.sharedMaterial);
            }

            public void SetColorToVignette(UIWidget w)
            {
                if (w == null) return;
                if (w.material == null) return;

                SetColorToTritoneMaterial(w.material);
                // After the colors are written, asks the widget's panel to rebuild its draw calls.
                if (w.panel != null)
                {
                    w.panel.RebuildAllDrawCalls();
                }
            }

            /// <summary>
            /// Blends in RGB, then pulls that result partway toward a color that keeps the RGB
            /// blend's hue but takes saturation and value interpolated from the endpoints.
            /// percentile sets how far the pull goes.
            /// </summary>
            public static Color LerpHSV(Color c0, Color c1, float x, float percentile = 0.5f)
            {
                Color cRef = Color.Lerp(c0, c1, x);
                // A percentile of zero returns the plain RGB blend.
                if (Mathf.Approximately(0, percentile)) return cRef;

                float H0, S0, V0 = 0;
                float H1, S1, V1 = 0;
                float HR, SR, VR = 0;

                Color.RGBToHSV(c0, out H0, out S0, out V0);
                Color.RGBToHSV(c1, out H1, out S1, out V1);
                Color.RGBToHSV(cRef, out HR, out SR, out VR);

                // Example: red to green at x = 0.5 gives cRef (0.5, 0.5, 0), a hue of yellow with
                // value 0.5. Both endpoints have S = V = 1, so cLerp is (1, 1, 0), and percentile
                // 0.5 returns (0.75, 0.75, 0), a brighter midpoint.
                Color cLerp = Color.HSVToRGB(HR, Mathf.LerpUnclamped(S0, S1, x), Mathf.LerpUnclamped(V0, V1, x));
                cLerp.a = cRef.a;

                return Color.Lerp(cRef, cLerp, percentile);
            }

            /// <summary>
            /// Returns null when either side is null. The name is not blended, so the result keeps
            /// the constructor's default name.
            /// </summary>
            public static ColorProfiles Lerp(ColorProfiles a, ColorProfiles b, float t, float percentile = 0.5f)
            {
                if (a == null || b == null) return null;
                return new ColorProfiles
                {
                    light = LerpHSV(a.light, b.light, t, percentile),
                    dark = LerpHSV(a.dark, b.dark, t, percentile),
                    vignetteDk = LerpHSV(a.vignetteDk, b.vignetteDk, t, percentile),
                    vignetteMd = LerpHSV(a.vignetteMd, b.vignetteMd, t, percentile),
                    vignetteLt = LerpHSV(a.vignetteLt, b.vignetteLt, t, percentile)
                };
            }

            /// <summary>
            /// Writes the flag colors and the vignette colors. A null material or renderer is
            /// skipped by the called methods.
            /// </summary>
            public void SetAllColors(MeshRenderer w, Material m)
            {
                SetColorProfileToMaterial(m);
                SetColorToVignette(w);
            }

            public void SetAllColors(UIWidget w, Material m)
            {
                SetColorProfileToMaterial(m);
                SetColorToVignette(w);
            }
		}

		/// <summary>
		/// List order defines the BackgroundColors values and the indices accepted by Animate and
		/// SetTo. Start applies entry 0.
		/// </summary>
		[HideInInspector]
		public List<ColorProfiles> m_profiles;

		MeshRenderer m_meshRenderer;
		Material m_material;
		/// <summary>
		/// Found lazily on first read: the first MeshRenderer on this object or its children,
		/// inactive ones included.
		/// </summary>
		public MeshRenderer meshRenderer
		{
			get
			{
				if(m_meshRenderer == null) GetMeshRenderer();
				return m_meshRenderer;
			}
			set
			{
				m_meshRenderer = value;
			}
		}
		/// <summary>
		/// Taken lazily from the renderer's sharedMaterial on first read, so a MeshRenderer must
		/// exist under this object.
		/// </summary>
		public Material material
		{
			get
			{
				if(m_material == null) GetMaterial();
				return m_material;
			}
			set
			{
				m_material = value;
			}
		}

		public MeshRenderer m_vignette;
        public UIWidget m_widget;

		[SerializeField] bool m_isAnimating = false;
		/// <summary>
		/// Transition progress from 0 to 1. Update advances it only while m_isAnimating is true.
		/// </summary>
		[SerializeField] float m_state = 0;

        /// <summary>
        /// Start point of the running transition. Animate fills it with a snapshot of the on-screen
        /// colors, and it is replaced by a copy of the target profile when a transition ends or
        /// SetTo runs.
        /// </summary>
        [SerializeField] ColorProfiles m_currentColors;

        public int m_currentProfile = 0;
		public int m_newProfile = 0;

		/// <summary>
		/// Wave phase accumulated per axis and written to the shader's _ExtTimeX and _ExtTimeY.
		/// </summary>
		float m_timeX = 0;
		float m_timeY = 0;

		/// <summary>
		/// Wave amplitude, frequency and speed per axis. x and y map to the shader's *X and *Y
		/// float properties.
		/// </summary>
		[Serializable]
		public class FlagParams
		{
			public Vector2 amplitude = Vector2.one;
			public Vector2 frequency = Vector2.one;
			public Vector2 speed = Vector2.one;

			public FlagParams() {}

			/// <summary>
			/// Requires a non-null material. Returns false without changes unless all six
			/// properties exist.
			/// </summary>
			public bool GetFromMaterial(Material m)
			{
				if(m.HasProperty("_WaveFrequencyX")
					&& m.HasProperty("_WaveFrequencyY")
					&& m.HasProperty("_WaveAmplitudeX")
					&& m.HasProperty("_WaveAmplitudeY")
					&& m.HasProperty("_WaveSpeedX")
					&& m.HasProperty("_WaveSpeedY"))
				{
					amplitude = new Vector2(m.GetFloat("_WaveAmplitudeX"), m.GetFloat("_WaveAmplitudeY"));
					frequency = new Vector2(m.GetFloat("_WaveFrequencyX"), m.GetFloat("_WaveFrequencyY"));
					speed = new Vector2(m.GetFloat("_WaveSpeedX"), m.GetFloat("_WaveSpeedY"));

					return true;
				}
				return false;
			}

			public bool SetToMaterial(Material m)
			{
				if(m == null) return false;

				if(m.HasProperty("_WaveFrequencyX")
					&& m.HasProperty("_WaveFrequencyY")
					&& m.HasProperty("_WaveAmplitudeX")
					&& m.HasProperty("_WaveAmplitudeY")
					&& m.HasProperty("_WaveSpeedX")
					&& m.HasProperty("_WaveSpeedY"))
				{
					m.SetFloat("_WaveFrequencyX", frequency.x);
					m.SetFloat("_WaveFrequencyY", frequency.y);
					m.SetFloat("_WaveAmplitudeX", amplitude.x);
					m.SetFloat("_WaveAmplitudeY", amplitude.y);
					m.SetFloat("_WaveSpeedX", speed.x);
					m.SetFloat("_WaveSpeedY", speed.y);

					return true;
				}
				return false;
			}

			public static FlagParams Lerp(FlagParams a, FlagParams b, float t)
			{
				return new FlagParams
				{
					amplitude = Vector2.Lerp(a.amplitude, b.amplitude, t),
					frequency = Vector2.Lerp(a.frequency, b.frequency, t),
					speed = Vector2.Lerp(a.speed, b.speed, t)
				};
			}

			/// <summary>
			/// t outside 0..1 extrapolates. For example, t = 1.5 between amplitudes 3.2 and 4 gives
			/// 4.4, so a transition curve that overshoots pushes past m_trans.
			/// </summary>
			public static FlagParams LerpUnclamped(FlagParams a, FlagParams b, float t)
			{
				return new FlagParams
				{
					amplitude = Vector2.LerpUnclamped(a.amplitude, b.amplitude, t),
					frequency = Vector2.LerpUnclamped(a.frequency, b.frequency, t),
					speed = Vector2.LerpUnclamped(a.speed, b.speed, t)
				};
			}
		}

        /// <summary>
        /// Idle wave settings. Start writes them to the material, and their speed drives the wave
        /// time whenever no transition runs.
        /// </summary>
        [Header("Normal Parameters:")]
		[SerializeField] public FlagParams m_normal = new FlagParams{
			amplitude = new Vector2(3.2f, 3.2f),
			frequency = new Vector2(0.0625f, 0.125f),
			speed = new Vector2(20, -8)
		};

        /// <summary>
        /// Wave settings reached where m_curveTrans is 1. The default speeds are six times the
        /// normal ones.
        /// </summary>
        [Header("Transition Parameters:")]
        [SerializeField] public FlagParams m_trans = new FlagParams{
			amplitude = new Vector2(4f, 4.8f),
			frequency = new Vector2(0.0625f, 0.125f),
			speed = new Vector2(120, -48)
		};


        /// <summary>
        /// Maps transition progress to the color blend weight. The default rises from 0 to 1.
        /// </summary>
        [Header("Animation Parameters")]
		[SerializeField] AnimationCurve m_curveColor = new AnimationCurve(
			new Keyframe(0, 0),
			new Keyframe(1, 1)
		);
		/// <summary>
		/// Rises from 0 to 1 at the midpoint and falls back to 0, so the wave swings toward m_trans
		/// and returns to m_normal by the end.
		/// </summary>
		[SerializeField] AnimationCurve m_curveTrans = new AnimationCurve(
			new Keyframe(0, 0),
			new Keyframe(0.5f, 1),
			new Keyframe(1, 0)
		);

		/// <summary>
		/// Works as the transition length in seconds, because Update adds deltaTime / m_speed. A
		/// value of 2 takes two seconds and 0.5 takes half a second.
		/// </summary>
		[SerializeField] float m_speed = 1;


		/// <summary>
		/// Searches the scene for an active FlagTransition. It neither reads nor sets instance.
		/// </summary>
		static FlagTransition GetInstance()
		{
			return GameObject.FindObjectOfType<FlagTransition>();
		}


		/// <summary>
		/// Replaces the vignette's, widget's and flag renderer's materials with new copies of their
		/// current ones, so later color and wave writes change only these copies. It also publishes
		/// this object as instance.
		/// </summary>
		public void Init ()
		{
			instance = this;

			// Clone the vignette's material instance:
            if (m_vignette != null)
            {
                m_vignette.material = new Material(m_vignette.sharedMaterial);
            }


            // Clone the widget's material instance:
            if (m_widget != null)
            {
                m_widget.material = new Material(m_widget.material);
            }


            // Clone this MeshRenderer's material instance:
            if (meshRenderer != null)
            {
                meshRenderer.material = new Material(meshRenderer.sharedMaterial);
            }
        }

		void GetMeshRenderer()
		{
			// The true argument lets an inactive child renderer be found.
			m_meshRenderer = GetComponentInChildren<MeshRenderer>(true);
		}

		void GetMaterial()
		{
			m_material = meshRenderer.sharedMaterial;
		}


		/// <summary>
		/// The vignette colors keep the ColorProfiles defaults of white, gray and black.
		/// </summary>
		public void AddColorProfile(string n, Color l, Color d)
		{
			m_profiles.Add(new ColorProfiles{
				name = n,
				light = l,
				dark = d
			});
		}

		public void AddColorProfile(ColorProfiles p)
		{
			m_profiles.Add(p);
		}

		public void InsertColorProfile(ColorProfiles p, int i)
		{
			// The index must lie between 0 and Count, as List.Insert requires. Inserting shifts
			// later entries, which changes the profile each BackgroundColors value selects.
			m_profiles.Insert(i, p);
		}

		public void InsertColorProfile(string n, Color l, Color d, int i)
		{
			m_profiles.Insert(i, new ColorProfiles{
				name = n,
				light = l,
				dark = d
			});
		}

		public void RemoveColorProfile(int i)
		{
			// Removing shifts later entries down, so enum values and stored indices past i then
			// select a different profile.
			m_profiles.RemoveAt(i);
		}

        /// <summary>
        /// Builds a new profile from what the flag material and vignette targets hold now. Returns
        /// null without a material or when the material lacks either flag color. Null vignette
        /// targets leave the tritone defaults.
        /// </summary>
        public ColorProfiles GetCurrentColorProfile()
        {
            if (material == null) return null;

            if (material.HasProperty("_ColorDark") && material.HasProperty("_ColorLight"))
            {
                ColorProfiles p = new ColorProfiles
                {
                    name = "New Color",
                    light = material.GetColor("_ColorLight"),
                    dark = material.GetColor("_ColorDark")
                };
                p.GetColorFromVignette(m_vignette);
                p.GetColorFromVignette(m_widget);

                return p;
            }
            else return null;
        }


        public void Animate(BackgroundColors colorProfile, float speed = 1)
		{
			Animate((int) colorProfile, speed);
		}


		/// <summary>
		/// Checks the material, then that profiles exist, then the index range, and throws on the
		/// first failure before any state changes.
		/// </summary>
		public void Animate(int colorProfile, float speed = 1)
		{
			if(material == null)
				throw new Exception("FlagTransition: material not set!");

			if(m_profiles.Count < 1)
				throw new Exception("FlagTransition: missing color profiles!");

			if(colorProfile < 0 || colorProfile >= m_profiles.Count)
				throw new Exception("FlagTransition: color value out of range");


			m_newProfile = colorProfile;


			// Snapshots the colors actually on screen rather than the stored profile, so a
			// transition started during another one continues from the blended colors instead of
			// jumping.
			m_currentColors.GetColorProfileFromMaterial(material);
            m_currentColors.GetColorFromVignette(m_vignette);
            m_currentColors.GetColorFromVignette(m_widget);


            // Restarts progress at 0 and keeps speed as this transition's duration.
            m_state = 0;
			m_speed = speed;
			m_isAnimating = true;
		}


		/// <summary>
		/// Adds speed times frame time on each axis instead of scaling a clock, so when Update
		/// changes the speed mid-transition only the rate changes and the wave does not jump.
		/// Example: speed 20 at 0.02 s per frame adds 0.4 to m_timeX each frame.
		/// </summary>
		void SetMaterialTime(Vector2 s)
		{
			if(material == null)
				return;


			m_timeX += Time.deltaTime * s.x;
			m_timeY += Time.deltaTime * s.y;

			material.SetFloat("_ExtTimeX", m_timeX);
			material.SetFloat("_ExtTimeY", m_timeY);
		}


		public void SetTo(BackgroundColors colorProfile)
		{
			SetTo((int) colorProfile);
		}


		/// <summary>
		/// Applies the profile immediately and cancels any running transition. Unlike Animate, it
		/// does not read the current colors.
		/// </summary>
		public void SetTo(int colorProfile)
		{
			if(material == null)
				throw new Exception("FlagTransition: material not set!");

			if(m_profiles.Count < 1)
				throw new Exception("FlagTransition: missing color profiles!");

			if(colorProfile < 0 || colorProfile >= m_profiles.Count)
				throw new Exception("FlagTransition: color value out of range");


			m_newProfile = colorProfile;


			m_currentProfile = colorProfile;
			// Copies the profile so that Animate's later snapshots, which write into
			// m_currentColors, never overwrite the stored list entry.
			m_currentColors = new ColorProfiles(m_profiles[colorProfile]);

            m_currentColors.SetColorProfileToMaterial(material);
			m_currentColors.SetColorToVignette(m_vignette);
            m_currentColors.SetColorToVignette(m_widget);

            if (m_widget != null && m_widget.panel != null)
            {
                m_widget.panel.RebuildAllDrawCalls();
            }


            m_state = 0;
			m_isAnimating = false;
		}


		/// <summary>
		/// Refreshes the renderer and material, applies profile 0 when the list has entries, and
		/// writes the normal wave parameters.
		/// </summary>
		void Start ()
		{
			// Get MeshRenderer & Material:
			GetMeshRenderer();
			GetMaterial();


			// Initial profile:
			if(m_profiles.Count > 0)
			{
				m_profiles[0].SetColorProfileToMaterial(material);
				m_profiles[0].SetColorToVignette(m_vignette);
                m_profiles[0].SetColorToVignette(m_widget);
            }

			// Initial parameters:
			m_normal.SetToMaterial(material);
		}


		void Update ()
		{
			// While idle only the wave time advances, at normal speed. Colors and wave parameters
			// keep their last written values.
			if(!m_isAnimating)
			{
				SetMaterialTime(m_normal.speed);
				return;
			}


			// Update State:
			if(m_state <= 0) m_state = 0;
			// Example: with m_speed 2 and 0.02 s frames, progress grows by 0.01 each frame and
			// reaches 1 after 100 frames.
			m_state += Time.deltaTime / m_speed;

			// On completion the start colors become a copy of the target. This final frame
			// therefore blends the target with itself and lands on it, whatever the color curve's
			// last value is.
			if(m_state >= 1)
			{
				m_state = 1;
				m_isAnimating = false;

				m_currentProfile = m_newProfile;
				m_currentColors = new ColorProfiles(m_profiles[m_currentProfile]);
			}

			// Sample Color & Trans Animations:
			float cStep = m_curveColor.Evaluate(Mathf.InverseLerp(m_curveColor.keys[0].time, m_curveColor.keys[m_curveColor.keys.Length - 1].time, m_state));
			// Both curves are sampled at the same progress. With the defaults, state 0.5 gives
			// cStep 0.5 and tStep 1.
			float tStep = m_curveTrans.Evaluate(Mathf.InverseLerp(m_curveTrans.keys[0].time, m_curveTrans.keys[m_curveTrans.keys.Length - 1].time, m_state));


			// Lerp Values:
			FlagParams lerp = FlagParams.LerpUnclamped(m_normal, m_trans, tStep);
			// The blend is unclamped, so curve values above 1 push the wave past m_trans.
			lerp.SetToMaterial(material);

			// Wave time advances at the blended speed, so the flag ripples faster during the
			// transition.
			SetMaterialTime(lerp.speed);


			// Lerp Color:
			ColorProfiles lerpColor = ColorProfiles.Lerp(m_currentColors, m_profiles[m_newProfile], cStep, 0.25f);

			// Colors blend with a quarter-strength HSV correction. The end point is always the
			// stored target profile, and the start point is the snapshot in m_currentColors.
			lerpColor.SetColorProfileToMaterial(material);
			lerpColor.SetColorToVignette(m_vignette);
            lerpColor.SetColorToVignette(m_widget);
        }
    }
