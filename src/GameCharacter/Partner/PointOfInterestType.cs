/*
 * Defines what a partner character needs from a point it can interact with: its kind, a priority,
 * start, finish-check, finish and interrupt hooks, plus its transform and anchor.
 */
using System.Threading;
using UnityEngine;

namespace Undying.GameCharacter.Partner
{
    // ReSharper disable once IdentifierTypo
    public interface IPointOfInterest
    {
        PointOfInterestType PointOfInterestType { get; }

        int GetPriority();

        void PartnerInteractStart(CancellationToken token);

        bool CheckInteractFinish();

        void PartnerInteractFinish();

        void PartnerInteractInterrupt();

        Transform GetTransform();

        GameObject GetAnchor();

        // ReSharper disable once InconsistentNaming
        bool UseCommonAnimation { get; }
    }

    /// <summary>
    /// Kinds of point of interest, reported through PointOfInterestType.
    /// </summary>
    public enum PointOfInterestType
    {
        SearchPoint,
        Sofa,
    }
}
