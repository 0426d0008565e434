/*
 * Declares a contract that maps a point in an image, given the image width, to a key identifier.
 */
using System;

using Selmetra.TORRAFEN.SubsystemControl.Defines;

namespace Selmetra.TORRAFEN.SubsystemControl.Interfaces.KeyLocation
{
  public interface ISelmetraKeyLocation
  {
    SelmetraKeyID CheckKeyPressed(Int32 xPos, Int32 yPos, Int32 imageWidth);
  }
}
