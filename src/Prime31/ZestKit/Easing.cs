/*
 * Easing curves that map elapsed time t and duration d to progress, which is 0 at t=0 and 1 at t=d
 * for the standard curves. Many of them normalize in place with t /= d inside the expression, so t
 * is reused afterwards as a value from 0 to 1. Back and Elastic overshoot outside that range, and
 * Punch starts and ends at 0.
 */
using UnityEngine;


namespace Prime31.ZestKit
{
	public static class Easing
	{
		public static class Linear
		{
			/// <summary>
			/// Progress is simply t/d, so t=1 and d=4 give 0.25.
			/// </summary>
			public static float EaseNone( float t, float d )
			{
				return t / d;
			}
		}


		public static class Quadratic
		{
			public static float EaseIn( float t, float d )
			{
				return ( t /= d ) * t;
			}


			/// <summary>
			/// Written as -n(n-2) with n=t/d, so n=0.5 gives 0.75.
			/// </summary>
			public static float EaseOut( float t, float d )
			{
				return -1f * ( t /= d ) * ( t - 2f );
			}


			/// <summary>
			/// Dividing by half the duration makes t run from 0 to 2. For example, t=3 and d=4 give
			/// 1.5, --t makes that 0.5, and the result is -0.5*(0.5*-1.5-1)=0.875.
			/// </summary>
			public static float EaseInOut( float t, float d )
			{
				if( (t /= d / 2) < 1f )
					return 0.5f * t * t;

				return -0.5f * ( ( --t ) * ( t - 2 ) - 1 );
			}
		}


		public static class Back
		{
			/// <summary>
			/// 2.70158 is 1.70158+1, and the curve dips below 0 early on: at n=0.25 it is about
			/// -0.064.
			/// </summary>
			public static float EaseIn( float t, float d )
			{
				return ( t /= d ) * t * ( 2.70158f * t - 1.70158f );
			}


			public static float EaseOut( float t, float d )
			{
				return ( t = t / d - 1 ) * t * ( 2.70158f * t + 1.70158f ) + 1;
			}


			/// <summary>
			/// Only one branch runs per call, so s is multiplied by 1.525 exactly once.
			/// </summary>
			public static float EaseInOut( float t, float d )
			{
				float s = 1.70158f;
				if( ( t /= d / 2 ) < 1 )
					return 0.5f * ( t * t * ( ( ( s *= 1.525f ) + 1 ) * t - s ) );

				return 0.5f * ( ( t -= 2 ) * t * ( ( ( s *= 1.525f ) + 1 ) * t + s ) + 2 );
			}
		}


		public static class Bounce
		{
			/// <summary>
			/// Four parabolic segments split at 1, 2 and 2.5 over 2.75. Since 2.75 squared is
			/// 7.5625, the first segment reaches exactly 1 at n=1/2.75.
			/// </summary>
			public static float EaseOut( float t, float d )
			{
				if( ( t /= d ) < ( 1 / 2.75 ) )
				{
					return 7.5625f * t * t;
				}
				else if( t < ( 2 / 2.75 ) )
				{
					return 7.5625f * ( t -= ( 1.5f / 2.75f ) ) * t + .75f;
				}
				else if( t < ( 2.5 / 2.75 ) )
				{
					return 7.5625f * ( t -= ( 2.25f / 2.75f ) ) * t + .9375f;
				}
				else
				{
					return 7.5625f * ( t -= ( 2.625f / 2.75f ) ) * t + .984375f;
				}
			}


			/// <summary>
			/// Mirrors EaseOut in time, so the bounces happen at the start.
			/// </summary>
			public static float EaseIn( float t, float d )
			{
				return 1f - EaseOut( d - t, d );
			}


			/// <summary>
			/// Each half runs its curve at double speed and is scaled into 0 to 0.5 or 0.5 to 1.
			/// </summary>
			public static float EaseInOut( float t, float d )
			{
				if( t < d / 2f )
					return EaseIn( t * 2f, d ) * 0.5f;

				return EaseOut( t * 2f - d, d ) * 0.5f + 0.5f;
			}
		}


		public static class Circular
		{
			public static float EaseIn( float t, float d )
			{
				return -( Mathf.Sqrt( 1.0f - ( t /= d ) * t ) - 1.0f );
			}


			public static float EaseOut( float t, float d )
			{
				return Mathf.Sqrt( 1.0f - ( t = t / d - 1.0f ) * t );
			}


			public static float EaseInOut( float t, float d )
			{
				if( ( t /= d / 2.0f ) < 1.0f )
					return -0.5f * ( Mathf.Sqrt( 1.0f - t * t ) - 1.0f );

				return 0.5f * ( Mathf.Sqrt( 1.0f - ( t -= 2.0f ) * t ) + 1.0f );
			}
		}


		public static class Cubic
		{
			public static float EaseIn( float t, float d )
			{
				return ( t /= d ) * t * t;
			}


			public static float EaseOut( float t, float d )
			{
				return ( t = t / d - 1f ) * t * t + 1f;
			}


			public static float EaseInOut( float t, float d )
			{
				if( ( t /= d / 2f ) < 1 )
					return ( 0.5f * t * t * t );

				return 0.5f * ( ( t -= 2 ) * t * t + 2 );
			}
		}


		/// <summary>
		/// The period a is 0.3 of the duration and the phase shift p is a quarter of it. The
		/// endpoints are returned exactly, because the power-and-sine formula does not land
		/// precisely on 0 or 1.
		/// </summary>
		public class Elastic
		{
			public static float EaseIn( float t, float d )
			{
				if( t == 0f )
					return 0f;

				if( ( t /= d ) == 1f )
					return 1f;

				float a = d * 0.30f;
				float p = a / 4f;

				return -( 1f * Mathf.Pow( 2f, 10f * ( t -= 1f ) ) * Mathf.Sin( ( t * d - p ) * ( 2f * Mathf.PI ) / a ) );
			}


			public static float EaseOut(float t, float d)
			{
				if( t == 0 )
					return 0;

				if( ( t /= d ) == 1 )
					return 1;

				float a = d * 0.30f;
				float p = a / 4f;

				return 1 * Mathf.Pow( 2, -10 * t ) * Mathf.Sin( ( t * d - p ) * ( 2 * Mathf.PI ) / a) + 1;
			}


			public static float EaseInOut(float t, float d)
			{
				if( t == 0 )
					return 0;

				if( ( t /= d / 2 ) == 2 )
					return 1;

				float a = d * ( 0.3f * 1.5f );
				float p = a / 4;


				if( t < 1 )
					return -0.5f * ( Mathf.Pow( 2, 10 * ( t -= 1 ) ) * Mathf.Sin( ( t * d - p ) * ( 2 * Mathf.PI ) / a ) );

				return Mathf.Pow( 2, -10 * ( t -= 1 ) ) * Mathf.Sin( ( t * d - p ) * ( 2 * Mathf.PI ) / a ) * 0.5f + 1;
			}

			/// <summary>
			/// Starts at 0 and returns to 0 at t=d, with an oscillation that decays along the way.
			/// </summary>
			public static float Punch(float t, float d)
			{
				if (t == 0) return 0;

				if ((t /= d) == 1) return 0;
				return Mathf.Pow(2f, -10f * t) * Mathf.Sin(t * (2f * Mathf.PI) / 0.3f);
			}
		}


		public static class Exponential
		{
			/// <summary>
			/// t=0 is special-cased because 2^-10 is about 0.001, not 0.
			/// </summary>
			public static float EaseIn( float t, float d )
			{
				return ( t == 0 ) ? 0f : Mathf.Pow( 2f, 10f * ( t / d - 1f ) );
			}


			/// <summary>
			/// t=d is special-cased because 1-2^-10 falls just short of 1.
			/// </summary>
			public static float EaseOut( float t, float d )
			{
				return ( t == d ) ? 1f : -Mathf.Pow( 2f, -10f * t / d ) + 1f;
			}


			public static float EaseInOut( float t, float d )
			{
				if( t == 0 )
					return 0f;

				if( t == d )
					return 1f;

				if( ( t /= d / 2f ) < 1f )
					return 0.5f * Mathf.Pow( 2f, 10f * ( t - 1f ) );

				return 0.5f * ( -Mathf.Pow( 2f, -10f * ( t -= 1f ) ) + 2f );
			}
		}


		public static class Quartic
		{
			public static float EaseIn( float t, float d )
			{
				return ( t /= d ) * t * t * t;
			}


			public static float EaseOut( float t, float d )
			{
				return -1 * ( ( t = t / d - 1 ) * t * t * t - 1 );
			}


			/// <summary>
			/// t is reused in two steps: first it is scaled to the range 0 to 2, then it is shifted
			/// by 2 for the second half.
			/// </summary>
			public static float EaseInOut( float t, float d )
			{
				t /= d / 2;
				if( t < 1 )
					return 0.5f * t * t * t * t;

				t -= 2;
				return -0.5f * ( t * t * t * t - 2 );
			}
		}


		public static class Quintic
		{
			public static float EaseIn( float t, float d )
			{
				return ( t /= d ) * t * t * t * t;
			}


			public static float EaseOut( float t, float d )
			{
				return ( t = t / d - 1 ) * t * t * t * t + 1;
			}


			public static float EaseInOut( float t, float d )
			{
				if( ( t /= d / 2 ) < 1f )
					return 0.5f * t * t * t * t * t;

				return 0.5f * ( ( t -= 2 ) * t * t * t * t + 2 );
			}
		}


		public static class Sinusoidal
		{
			public static float EaseIn( float t, float d )
			{
				return -1.0f * Mathf.Cos( t / d * ( Mathf.PI / 2.0f ) ) + 1.0f;
			}


			public static float EaseOut( float t, float d )
			{
				return Mathf.Sin( t / d * ( Mathf.PI / 2.0f ) );
			}


			/// <summary>
			/// A half cosine wave, so t=d/2 gives exactly 0.5.
			/// </summary>
			public static float EaseInOut( float t, float d )
			{
				return -0.5f * ( Mathf.Cos( Mathf.PI * t / d ) - 1.0f );
			}
		}
	}
}
