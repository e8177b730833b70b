#!/usr/bin/env bash
# Runs ReadinessTool.Client here: bash run.sh [proxyUrl port [username password]]
# Builds the client and the regional-server stand-in, starts the AWS stand-in (moto) on 127.0.0.1:5000
# unless something already listens there, creates what the client's App.config names (queues, topics with
# raw queue subscriptions, the reply bucket and table, the public-read config file), starts the server
# stand-in for IL and for US in the background and runs the client in the foreground with the arguments
# given. Whatever it started is stopped when it ends.
set -euo pipefail
cd "$(dirname "$0")"
port=5000
export AWS_ENDPOINT_URL=http://127.0.0.1:$port
export AWS_ACCESS_KEY_ID=${AWS_ACCESS_KEY_ID:-testing} AWS_SECRET_ACCESS_KEY=${AWS_SECRET_ACCESS_KEY:-testing}
export AWS_DEFAULT_REGION=eu-west-1 AWS_REGION=eu-west-1
# Mono: lets the Windows path of logFilesPath (.\logs\...) work as it is.
export MONO_IOMAP=all

dotnet build -nologo -v q ReadinessTool.Client/ReadinessTool.Client.csproj
dotnet build -nologo -v q stubs/ReadinessServer/ReadinessServer.csproj

pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
if ! curl -s -o /dev/null "$AWS_ENDPOINT_URL"; then
  python3 -m moto.server -H 127.0.0.1 -p $port >/tmp/readiness-moto.log 2>&1 &
  pids+=($!)
  for _ in $(seq 50); do curl -s -o /dev/null "$AWS_ENDPOINT_URL" && break; sleep 0.2; done
fi

aws() { command aws --endpoint-url "$AWS_ENDPOINT_URL" --output text "$@"; }
for queue in il-requests us-requests sense; do
  aws sqs create-queue --queue-name $queue >/dev/null
done
for topic in us-requests sense; do
  arn=$(aws sns create-topic --name $topic --query TopicArn)
  aws sns subscribe --topic-arn "$arn" --protocol sqs --notification-endpoint arn:aws:sqs:eu-west-1:123456789012:$topic \
    --attributes RawMessageDelivery=true >/dev/null
done
for bucket in il-replies readiness-config; do
  aws s3api head-bucket --bucket $bucket 2>/dev/null ||
    aws s3api create-bucket --bucket $bucket --create-bucket-configuration LocationConstraint=eu-west-1 >/dev/null
done
echo '{"SiteName": "Site-1"}' >/tmp/readiness-client-settings.json
aws s3api put-object --bucket readiness-config --key client-settings.json --acl public-read \
  --body /tmp/readiness-client-settings.json >/dev/null
aws dynamodb describe-table --table-name us-replies >/dev/null 2>&1 ||
  aws dynamodb create-table --table-name us-replies --attribute-definitions AttributeName=id,AttributeType=S \
    --key-schema AttributeName=id,KeyType=HASH --billing-mode PAY_PER_REQUEST >/dev/null

for region in IL US; do
  mono stubs/ReadinessServer/bin/Debug/net48/ReadinessServer.exe $region &
  pids+=($!)
  echo "Server stand-in for $region: pid $!"
done

# In its own folder, where log4net writes logs/ and logFilesPath looks.
cd ReadinessTool.Client/bin/Debug/net48
mono ReadinessTool.Client.exe "$@"
