/*
 * Defines a parameterless callback type that returns a list of paint templates.
 */
using ElbeZa.Controllers;
using ElbeZa.Entities;

namespace ElbeZa.Services;

public delegate List<PaintTemplate> LoadPaintTemplatesCallBack();
