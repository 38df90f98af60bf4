using Sony.RaldaVo.Kernel;

// ResourceFactory reads this assembly's own strings from Sony.RaldaVo.clrshared.Strings.
[assembly: ResourceFile("Sony.RaldaVo.clrshared", "Strings")]
