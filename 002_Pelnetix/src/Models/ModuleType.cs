/*
 * Numbered module kinds; default(ModuleType) is Unknown because Unknown is zero.
 */
using System;

namespace Pelnetix.Models
{
    public enum ModuleType
    {
        Unknown = 0,
        Page = 1,
        Article = 2,
        Question = 3,
        Reflection = 4,
        VIASurvey = 5,
        Action = 6
    }
}
