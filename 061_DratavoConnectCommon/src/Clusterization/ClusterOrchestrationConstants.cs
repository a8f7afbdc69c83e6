namespace Dratavo.Connect.Common.Clusterization;

/// <summary>
/// Units follow the suffix: MSec, Sec or Min. In plain terms: connect 10 s, response 15 s, leader
/// tick 1 min, election tick 5 s, inactivity 24 h, maintenance 10 min, certificate change 2 min.
/// The previous-leader and preferred-priority delays are both 30 s.
/// </summary>
public static class ClusterOrchestrationConstants
    {
        //Default port for instance separate ClusterOrchestration service
        public const int ClusterOrchestrationDefaultServicePort = 4651; 
        
        //Connection timeout for sockets
        public const int ConnectTimeoutMSec = 10000;    
        
        //Response 
        public const int MessageResponseTimeoutMSec = 15000; 
        
        //How often the leader election logic is triggered if not triggered manually
        public const int DefaultLogicTickPeriodMSec = 60000; 
        
        //How often the logic is triggered when a leader needs to be changed - correspondently the new leader is being elected
        public const int BossFightTickPeriodMSec = 5000;
        
        //Delay after which the myself === boss is assigned if the leader is inactive for any reason (is considered inactive only after InstanceInactivityIntervalSec)
        public const int DelayForPreviousBossSec = 30;
        //The leader needs to wait a bit until its temporary preferred priority (assigned if certificates change) changes back to the default one. Otherwise the result may be racy
        public const int DelayForPreferredPrioritySec = 30; 
        
        //How long the instance recognized as inactive during leader election (strictly) This value is used in the ClusterInstanceHealthy function after the last updatedAtDateTimeUtc of the instance
        public const int InstanceInactivityIntervalSec = 86400;

        //The leader maintenance period: instances cleanup, certificate being watched for, database version alignment watched for, etc
        public const int DefaultMaintenancePeriodMin = 10;
        
        //Timer interval after which to trigger the leader maintenance if the client certs were changed
        public const int DefaultCertificateChangeMaintenanceSec = 120;
    }
