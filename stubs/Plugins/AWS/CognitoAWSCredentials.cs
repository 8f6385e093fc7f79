// Stand-in for the AWS SDK for Unity (Amazon.Runtime, Amazon.CognitoIdentity): credentials that are only logged.
using UnityEngine;

namespace Amazon.Runtime
{
    public abstract class AWSCredentials
    {
    }
}

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials : Amazon.Runtime.AWSCredentials
    {
        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
        {
            Debug.Log("[AWS stand-in] CognitoAWSCredentials pool=" + identityPoolId + " region=" + region);
        }
    }
}
