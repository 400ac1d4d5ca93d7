/*
 * Contract for a group that supplies components, rechecks its source for changes, exposes a Dummy,
 * updates and disposes.
 */
using System;
using System.Collections.Generic;
using ThrottleLibrary.Componentes;
using ThrottleLibrary.Util;

namespace ThrottleLibrary.Componentes.Grupos
{
	/// <summary>
	/// Description of IGrupo.
	/// </summary>
    public interface IGrupo : IDisposable
    {
        List<AbsComponente> getComponentes();
        void DeteccionDeCambios();
        Dummy getDummy();

        void Update();
    }
}
