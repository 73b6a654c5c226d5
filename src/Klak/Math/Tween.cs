using UnityEngine;

namespace Klak.Math
{
    /// <summary>
    /// ETween class provides an intuitive and interface for frame-rate
    /// independent exponential tweening operations.
    /// </summary>
    /// <remarks>
    /// The term "exponential tween" doesn't mean "a tween using an exponential
    /// curve" but "tweening an object from the current point to a target point
    /// following multiplication of constant ratios". Apparently it's
    /// discontinuous and looks tacky when used with AnimationCurve.
    /// </remarks>
    public static class ETween
    {
        #region ETween methods

        /// <summary>
        /// Calculates a tween step of a value. The 'omega' parameter defines
        /// the bias point of the tweening operation. From the description of
        /// exponential tweening, it becomes 50% completion after 0.693/omega
        /// seconds. A value with 6.93 will become 99.9% completion in one
        /// second.
        /// </summary>
        /// <param name="current">The current position of the tween.</param>
        /// <param name="target">The target position of the tween.</param>
        /// <param name="omega">The speed parameter of the tween.</param>
        /// <returns>A position for the next time step.</returns>
        public static float Step(float current, float target, float omega)
        {
            // exp is the share of the remaining gap kept this frame. For example, omega 6.93 at 60
            // fps gives exp ≈ 0.891, which closes about 10.9% of the gap per frame and 99.9% after
            // 60 frames.
            var exp = Mathf.Exp(- omega * Time.deltaTime);
            // Mathf.Lerp clamps its factor, so a zero delta time, or a negative omega making exp ≥
            // 1, leaves current unchanged.
            return Mathf.Lerp(target, current, exp);
        }

        /// <summary>
        /// Calculates a tween step of a angle. It has almost the same effect
        /// as Step(float, float, float), but it takes account of overflow of
        /// the angle value.
        /// </summary>
        /// <param name="current">The current angle of the tween.</param>
        /// <param name="target">The target angle of the tween.</param>
        /// <param name="omega">The speed parameter of the tween.</param>
        /// <returns>An angle for the next time step.</returns>
        public static float StepAngle(float current, float target, float omega)
        {
            var exp = Mathf.Exp(- omega * Time.deltaTime);
            // DeltaAngle takes the shortest signed difference. Going from 350 toward 10 gives +20,
            // so the value passes through 360 rather than back through 180.
            var delta = Mathf.DeltaAngle(current, target);
            // The result is never wrapped or clamped. In that example with exp 0.9 it is -8, the
            // same heading as 352. A negative omega makes the gap grow.
            return target - delta * exp;
        }

        /// <summary>
        /// Calculates a tween step of a vector. It regards the vector as a 
        /// "position" is a 3D space.
        /// </summary>
        /// <param name="current">The current position of the tween.</param>
        /// <param name="target">The target position of the tween.</param>
        /// <param name="omega">The speed parameter of the tween.</param>
        /// <returns>A position for the next time step.</returns>
        public static Vector3 Step(Vector3 current, Vector3 target, float omega)
        {
            var exp = Mathf.Exp(- omega * Time.deltaTime);
            // Vector3.Lerp also clamps, giving the same zero-time and negative-omega behaviour as
            // the float version.
            return Vector3.Lerp(target, current, exp);
        }

        /// <summary>
        /// Calculates a tween step of a quaternion. It regards the quaternion
        /// as a "rotation" is a 3D space.
        /// </summary>
        /// <param name="current">The current rotation of the tween.</param>
        /// <param name="target">The target rotation of the tween.</param>
        /// <param name="omega">The speed parameter of the tween.</param>
        /// <returns>A rotation for the next time step.</returns>
        public static Quaternion Step(Quaternion current, Quaternion target, float omega)
        {
            // Unity's quaternion equality allows a tiny tolerance, so nearly equal rotations snap
            // exactly to target.
            if (current == target) return target;
            var exp = Mathf.Exp(- omega * Time.deltaTime);
            // Quaternion.Lerp normalizes its result, so the step stays a valid rotation.
            return Quaternion.Lerp(target, current, exp);
        }
        
        #endregion
    }

    /// <summary>
    /// DTween class provides an intuitive interface for the damped harmonic
    /// oscillation operation. It's similar to <c>ETween</c> class of Klak,
    /// but allows you to adjust inertia by specifying natural angular
    /// frequency and damping coefficient of the oscillator.
    /// </summary>
    public struct DTween
    {
        #region Public member variables

        /// <summary>
        /// Current value of the variable.
        /// </summary>
        public float position;

        /// <summary>
        /// Current velocity of the variable.
        /// </summary>
        public float velocity;

        /// <summary>
        /// Angular frequency of the system.
        /// </summary>
        public float omega;

        #endregion

        #region Public methods/operators

        /// <summary>
        /// Update a value using the given parameters.
        /// </summary>
        /// <param name="current">Current value.</param>
        /// <param name="target">Target value.</param>
        /// <param name="velocity">Current velocity (will be updated).</param>
        /// <param name="omega">Undamped angular frequency.</param>
        /// <returns>Updated position.</returns>
        public static float Step
            (float current, float target, ref float velocity, float omega)
        {
            // omega * exp(-omega * t) is the transient solution of the system
            // when the attractor turns into one-frame delta function.
            var delta = Time.deltaTime;
            // Adds one frame of spring acceleration, -omega² times the offset from target, to the
            // velocity. Example: omega 10, delta 0.02, current 1, target 0 and velocity 0 give
            // dVel -2.
            var dVel = velocity - (current - target) * (omega * omega * delta);

            // The denominator is derived from a polynomial approximation of
            // e^dt in second-order polynomial. Since the zeroth-order term is
            // canceled, it's derived from (1 + omega * delta) ^ 2.
            var coeff = 1 + omega * delta;
            // Continuing the example, coeff is 1.2, so velocity becomes -2 / 1.44 ≈ -1.389 and the
            // new position is ≈ 0.972. Position moves with this new velocity, not the old one.
            velocity = dVel / (coeff * coeff);

            // Position update
            return current + velocity * delta;
        }

        /// <summary>
        /// Update a Vector2 value using the given parameters.
        /// </summary>
        /// <param name="current">Current value.</param>
        /// <param name="target">Target value.</param>
        /// <param name="velocity">Current velocity (will be updated).</param>
        /// <param name="omega">Undamped angular frequency.</param>
        /// <returns>Updated position.</returns>
        public static Vector2 Step
            (Vector2 current, Vector2 target, ref Vector2 velocity, float omega)
        {
            var delta = Time.deltaTime;
            // Same integration as the float version, applied per component.
            var dVel = velocity - (current - target) * (omega * omega * delta);

            var coeff = 1 + omega * delta;
            velocity = dVel / (coeff * coeff);

            return current + velocity * delta;
        }

        /// <summary>
        /// Update a Vector3 value using the given parameters.
        /// </summary>
        /// <param name="current">Current value.</param>
        /// <param name="target">Target value.</param>
        /// <param name="velocity">Current velocity (will be updated).</param>
        /// <param name="omega">Undamped angular frequency.</param>
        /// <returns>Updated position.</returns>
        public static Vector3 Step
            (Vector3 current, Vector3 target, ref Vector3 velocity, float omega)
        {
            var delta = Time.deltaTime;
            var dVel = velocity - (current - target) * (omega * omega * delta);

            var coeff = 1 + omega * delta;
            velocity = dVel / (coeff * coeff);

            return current + velocity * delta;
        }

        /// <summary>
        /// Update a Vector4 value using the given parameters.
        /// </summary>
        /// <param name="current">Current value.</param>
        /// <param name="target">Target value.</param>
        /// <param name="velocity">Current velocity (will be updated).</param>
        /// <param name="omega">Undamped angular frequency.</param>
        /// <returns>Updated position.</returns>
        public static Vector4 Step
            (Vector4 current, Vector4 target, ref Vector4 velocity, float omega)
        {
            var delta = Time.deltaTime;
            var dVel = velocity - (current - target) * (omega * omega * delta);

            var coeff = 1 + omega * delta;
            velocity = dVel / (coeff * coeff);
            return current + velocity * delta;
        }

        /// <summary>
        /// Update a quaternion value using the given parameters.
        /// </summary>
        /// <param name="current">Current value.</param>
        /// <param name="target">Target value.</param>
        /// <param name="velocity">Current velocity (will be updated).</param>
        /// <param name="omega">Undamped angular frequency.</param>
        /// <returns>Updated position.</returns>
        public static Quaternion Step
            (Quaternion current, Quaternion target, ref Vector4 velocity, float omega)
        {
            // The rotation is integrated as a plain 4D vector. q and -q describe the same
            // rotation, which the sign flip below relies on.
            var q0 = new Vector4(current.x, current.y, current.z, current.w);
            var q1 = new Vector4(target.x, target.y, target.z, target.w);

            // Short-cut path selection
            if (Vector4.Dot(q0, q1) < 0) q1 = -q1;

            var delta = Time.deltaTime;
            var dVel = velocity - (q0 - q1) * (omega * omega * delta);

            var coeff = 1 + omega * delta;
            velocity = dVel / (coeff * coeff);
            // Integration moves the vector off the unit sphere, so it is normalized back into a
            // valid rotation. The velocity itself is never normalized.
            var q_next = Vector4.Normalize(q0 + velocity * delta);
            return new Quaternion(q_next.x, q_next.y, q_next.z, q_next.w);
        }

        /// <summary>
        /// Create an instance.
        /// </summary>
        /// <param name="position">Initial position.</param>
        /// <param name="omega">Undamped angular frequency.</param>
        public DTween(float position, float omega)
        {
            this.position = position;
            // Starts at rest, so the first steps accelerate from zero velocity.
            velocity = 0;
            this.omega = omega;
        }

        /// <summary>
        /// Update the instance using this step function.
        /// </summary>
        /// <param name="target">Target position.</param>
        public void Step(float target)
        {
            // This is a struct, so stepping a copy, such as one returned from a property, leaves
            // the original unchanged.
            position = Step(position, target, ref velocity, omega);
        }

        /// <summary>
        /// Cast operator for float.
        /// </summary>
        /// <param name="m">An instance of DTween.</param>
        /// <returns>The position of the instance.</returns>
        public static implicit operator float(DTween m)
        {
            return m.position;
        }
        #endregion
    }
        /// <summary>
    /// Damped oscillator of a Vector2 variable.
    /// </summary>
    public struct DTweenVector2
    {
        /// <summary>
        /// Current position.
        /// </summary>
        public Vector2 position;

        /// <summary>
        /// Current velocity.
        /// </summary>
        public Vector2 velocity;

        /// <summary>
        /// Angular frequency.
        /// </summary>
        public float omega;

        /// <summary>
        /// Creates an instance of DTweenVector2.
        /// </summary>
        public DTweenVector2(Vector2 position, float omega)
        {
            this.position = position;
            velocity = Vector2.zero;
            this.omega = omega;
        }

        /// <summary>
        /// Update the variable.
        /// </summary>
        /// <param name="target">Target value.</param>
        public void Step(Vector2 target)
        {
            // Uses the Vector2 overload, and velocity is kept in this instance between calls.
            position = DTween.Step(position, target, ref velocity, omega);
        }

        /// <summary>
        /// Implicit cast operator which extracts the position from the
        /// instance.
        /// </summary>
        public static implicit operator Vector2(DTweenVector2 m)
        {
            return m.position;
        }
    }

    /// <summary>
    /// Damped oscillator of a Vector3 variable.
    /// </summary>
    struct DTweenVector3
    {
        /// <summary>
        /// Current position.
        /// </summary>
        public Vector3 position;

        /// <summary>
        /// Current velocity.
        /// </summary>
        public Vector3 velocity;

        /// <summary>
        /// Angular frequency.
        /// </summary>
        public float omega;

        /// <summary>
        /// Creates an instance of DTweenVector3.
        /// </summary>
        public DTweenVector3(Vector3 position, float omega)
        {
            this.position = position;
            velocity = Vector3.zero;
            this.omega = omega;
        }

        /// <summary>
        /// Update the variable.
        /// </summary>
        /// <param name="target">Target position.</param>
        public void Step(Vector3 target)
        {
            position = DTween.Step(position, target, ref velocity, omega);
        }

        /// <summary>
        /// Implicit cast operator which extracts the position from the
        /// instance.
        /// </summary>
        public static implicit operator Vector3(DTweenVector3 m)
        {
            return m.position;
        }
    }

    /// <summary>
    /// Damped oscillator of a quaternion (rotation) variable.
    /// </summary>
    struct DTweenQuaternion
    {
        /// <summary>
        /// Current position.
        /// </summary>
        public Quaternion rotation;

        /// <summary>
        /// Current velocity.
        /// </summary>
        public Vector4 velocity;

        /// <summary>
        /// Angular frequency.
        /// </summary>
        public float omega;

        /// <summary>
        /// Creates an instance of DTweenQuaternion.
        /// </summary>
        public DTweenQuaternion(Quaternion rotation, float omega)
        {
            this.rotation = rotation;
            velocity = Vector4.zero;
            this.omega = omega;
        }

        /// <summary>
        /// Update the variable.
        /// </summary>
        /// <param name="target">Target rotation.</param>
        public void Step(Quaternion target)
        {
            // Velocity is 4D because the quaternion overload integrates all four components.
            rotation = DTween.Step(rotation, target, ref velocity, omega);
        }

        /// <summary>
        /// Implicit cast operator which extracts the rotation from the
        /// instance.
        /// </summary>
        public static implicit operator Quaternion(DTweenQuaternion m)
        {
            return m.rotation;
        }
    }
}
