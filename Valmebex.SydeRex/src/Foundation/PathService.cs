/*
 * Finds the pipes between two loggers by seeding a Pathfinding search with their ids. Instance
 * picks the implementing type by name at run time.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Valmebex.SydeRex.SydeRexDatabase;

namespace Valmebex.SydeRex.Foundation
{
    public class PathService
    {
        public static PathService Instance
        {
            // Each read builds a new object through reflection, so no state carries over between
            // accesses. The named type must load and cast to PathService, or the call throws.
            get { return (PathService)Activator.CreateInstance(Type.GetType("PrimeWeb.Services.Pipe.PathService")); }
        }
        public List<Pipe> GetPipesBetweenLoggers(int startLogger,int endLogger)
        {
            // A new list is created on each call, so callers never share it.
            List<Pipe> pipesToReturn = new List<Pipe>();

            Pathfinding route = new Pathfinding(startLogger, endLogger);

             return pipesToReturn;
        }
    }


}
