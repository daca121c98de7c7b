/*
 * One key of an avatar clip's facial track: the expression the face takes from Time on.
 */
using System;
using Microsoft.Xna.Framework.GamerServices;

namespace CustomAvatarAnimation
{
    public class ExpressionKeyframe
    {
        public TimeSpan Time;
        public AvatarExpression Expression;
    }
}
