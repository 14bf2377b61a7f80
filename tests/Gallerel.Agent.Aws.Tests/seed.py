"""Makes the test data of the AWS tests through the AWS stand-in's API (boto3).

Usage: seed.py ENDPOINT
"""
import io
import json
import sys
import zipfile

import boto3

ENDPOINT = sys.argv[1]


def client(service, region="eu-west-1"):
    return boto3.client(service, endpoint_url=ENDPOINT, region_name=region,
                        aws_access_key_id="test", aws_secret_access_key="test")


sqs = client("sqs")
dlq_url = sqs.create_queue(QueueName="orders-dlq")["QueueUrl"]
dlq_arn = sqs.get_queue_attributes(QueueUrl=dlq_url, AttributeNames=["QueueArn"])["Attributes"]["QueueArn"]
orders_url = sqs.create_queue(QueueName="orders", Attributes={
    "RedrivePolicy": json.dumps({"deadLetterTargetArn": dlq_arn, "maxReceiveCount": "3"})})["QueueUrl"]
for i in range(5):
    sqs.send_message(QueueUrl=orders_url, MessageBody=f"order {i}")
for i in range(2):
    sqs.send_message(QueueUrl=dlq_url, MessageBody=f"failed order {i}")
sqs.create_queue(QueueName="orders.fifo", Attributes={"FifoQueue": "true"})
sink_url = sqs.create_queue(QueueName="events-sink")["QueueUrl"]
sink_arn = sqs.get_queue_attributes(QueueUrl=sink_url, AttributeNames=["QueueArn"])["Attributes"]["QueueArn"]
client("sqs", "eu-north-1").create_queue(QueueName="north-only")

sns = client("sns")
sns.create_topic(Name="alerts")
events_arn = sns.create_topic(Name="events")["TopicArn"]
sns.subscribe(TopicArn=events_arn, Protocol="sqs", Endpoint=sink_arn)

eventbridge = client("events")
eventbridge.put_rule(Name="nightly", ScheduleExpression="rate(1 day)", State="DISABLED")
eventbridge.put_rule(Name="orders-rule", EventPattern=json.dumps({"source": ["shop.orders"]}), State="ENABLED")
eventbridge.put_targets(Rule="orders-rule", Targets=[{"Id": "sink", "Arn": sink_arn}])

role = client("iam").create_role(RoleName="worker-role", AssumeRolePolicyDocument=json.dumps({
    "Version": "2012-10-17",
    "Statement": [{"Effect": "Allow", "Principal": {"Service": "lambda.amazonaws.com"}, "Action": "sts:AssumeRole"}]}))
code = io.BytesIO()
with zipfile.ZipFile(code, "w") as archive:
    archive.writestr("handler.py", "def handle(event, context):\n    return event\n")
client("lambda").create_function(FunctionName="worker", Runtime="python3.12", Role=role["Role"]["Arn"],
                                 Handler="handler.handle", Code={"ZipFile": code.getvalue()}, Timeout=30)

cloudwatch = client("cloudwatch")
cloudwatch.put_metric_data(Namespace="AWS/Lambda", MetricData=[
    {"MetricName": "Errors", "Dimensions": [{"Name": "FunctionName", "Value": "worker"}], "Value": 7},
    {"MetricName": "Invocations", "Dimensions": [{"Name": "FunctionName", "Value": "worker"}], "Value": 12}])
cloudwatch.put_metric_alarm(AlarmName="high-errors", MetricName="Errors", Namespace="AWS/Lambda", Statistic="Sum",
                            Dimensions=[{"Name": "FunctionName", "Value": "worker"}], Period=60, EvaluationPeriods=1,
                            Threshold=1, ComparisonOperator="GreaterThanThreshold")
cloudwatch.set_alarm_state(AlarmName="high-errors", StateValue="ALARM", StateReason="Errors above 1")
print("seeded")
